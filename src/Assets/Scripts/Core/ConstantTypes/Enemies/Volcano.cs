/*
 * Adds a fire cooldown and a squared fire distance to Enemy; unset values stay 0.
 */
namespace Core.ConstantTypes.Enemies
{
	public class Volcano : Enemy
	{
		public float FireCooldown { get; set; }
		public float FireDistanceSquared { get; set; }
	}
}
