/*
 * Adds three float attack settings to Enemy, each 0 unless set.
 */
namespace Core.ConstantTypes.Enemies
{
	public class Jenny : Enemy
	{
		public float AttackCooldown { get; set; }
		public float AttackRange { get; set; }
		public float DirectionAttackRange { get; set; }
	}
}
