namespace Core.ConstantTypes.Enemies
{
	public class Volcano : Enemy
	{
		public float FireCooldown { get; init; }
		public float FireDistanceSquared { get; init; }
	}
}
