/*
 * Adds flight, freeze-movement and fall-shake floats to Enemy; each stays 0 until an initializer
 * such as Constants.Titan sets it.
 */
namespace Core.ConstantTypes.Enemies
{
	public class Titan : Enemy
	{
		public float FlightHeight { get; set; }
		public float FreezeFlyTime { get; set; }
		public float FreezeFallTime { get; set; }
		public float FreezeRaiseHeight { get; set; }
		public float FallShakeStrength { get; set; }
		public float FallShakeNegation { get; set; }
	}
}
