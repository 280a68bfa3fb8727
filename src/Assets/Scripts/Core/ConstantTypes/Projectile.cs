/*
 * Settable projectile stats; Constants fills one object per projectile kind, and unset fields stay
 * zero.
 */
using UnityEngine;

namespace Core.ConstantTypes
{
	public class Projectile
	{
		public int Damage { get; set; }
		public float MoveSpeed { get; set; }
		public float LiveTime { get; set; }
		public Vector2 ShadowOffset { get; set; }
	}
}
