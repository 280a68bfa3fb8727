namespace Core.ConstantTypes.Enemies
{
	public class Jenny : Enemy
	{
		public float AttackCooldown { get; init; }
		public float AttackRange { get; init; }
		public float DirectionAttackRange { get; init; }
	}
}
