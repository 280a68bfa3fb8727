/*
 * Adds a player offset, Sqr-named rise and fall thresholds, attack and transition timings and a
 * kill-area multiplier to Enemy; all start at zero.
 */
using UnityEngine;

namespace Core.ConstantTypes.Enemies
{
	public class Ghost : Enemy
	{
		public Vector2 PlayerOffset { get; set; }
		public float LengthBeforeRisingSqr { get; set; }
		public float LengthBeforeFallingSqr { get; set; }
		public float AttackHeight { get; set; }
		public float AttackRiseSpeed { get; set; }
		public float TransitionAnimationCooldown { get; set; }
		public float KillAreaMultiplier { get; set; }
	}
}
