using UnityEngine;

namespace Core.ConstantTypes
{
	public class Projectile
	{
		public int Damage { get; init; }
		public float MoveSpeed { get; init; }
		public float LiveTime { get; init; }
		public Vector2 ShadowOffset { get; init; }
	}
}
