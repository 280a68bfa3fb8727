/*
 * Holds the movement speed, own and colliding CollisionTags, dust particle names and plate flag
 * for pushables; everything stays at its default until set.
 */
using Core.Collision;

namespace Core.ConstantTypes
{
	public class Pushable
	{
		public float MoveSpeed { get; set; }
		public CollisionTags CollisionTags { get; set; }
		public CollisionTags CollidesWithTags { get; set; }
		public string ParticleHorizontalDust { get; set; }
		public string ParticleVerticalDust { get; set; }
		public bool PushesDownPlates { get; set; }
	}
}
