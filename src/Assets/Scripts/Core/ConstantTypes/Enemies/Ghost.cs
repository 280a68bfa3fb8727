using UnityEngine;

namespace Core.ConstantTypes.Enemies
{
	public class Ghost : Enemy
	{
		public Vector2 PlayerOffset { get; init; }
		public float LengthBeforeRisingSqr { get; init; }
		public float LengthBeforeFallingSqr { get; init; }
		public float AttackHeight { get; init; }
		public float AttackRiseSpeed { get; init; }
		public float TransitionAnimationCooldown { get; init; }
		public float KillAreaMultiplier { get; init; }
	}
}
