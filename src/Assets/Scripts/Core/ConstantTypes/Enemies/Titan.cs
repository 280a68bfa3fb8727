namespace Core.ConstantTypes.Enemies
{
	public class Titan : Enemy
	{
		public float FlightHeight { get; init; }
		public float FreezeFlyTime { get; init; }
		public float FreezeFallTime { get; init; }
		public float FreezeRaiseHeight { get; init; }
		public float FallShakeStrength { get; init; }
		public float FallShakeNegation { get; init; }
	}
}
