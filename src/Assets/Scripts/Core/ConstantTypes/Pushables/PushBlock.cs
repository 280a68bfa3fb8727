using UnityEngine;

namespace Core.ConstantTypes.Pushables
{
	public class PushBlock : Pushable
	{
		public Vector2 MeltOffset { get; init; }
		public float DestroyShakeStrength { get; init; }
		public float DestroyShakeNegation { get; init; }
	}
}
