/*
 * Extends Pushable with a melt offset and a destroy-shake strength and negation.
 */
using UnityEngine;

namespace Core.ConstantTypes.Pushables
{
	public class PushBlock : Pushable
	{
		public Vector2 MeltOffset { get; set; }
		public float DestroyShakeStrength { get; set; }
		public float DestroyShakeNegation { get; set; }
	}
}
