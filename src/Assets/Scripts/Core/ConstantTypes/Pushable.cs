using Core.Collision;

namespace Core.ConstantTypes
{
	public class Pushable
	{
		public float MoveSpeed { get; init; }
		public CollisionTags CollisionTags { get; init; }
		public CollisionTags CollidesWithTags { get; init; }
		public string ParticleHorizontalDust { get; init; }
		public string ParticleVerticalDust { get; init; }
		public bool PushesDownPlates { get; init; }
	}
}
