/*
 * Adds SpinSpeed to Projectile; Constants.Axe sets it to 720.
 */
namespace Core.ConstantTypes.Projectiles
{
	public class Axe : Projectile
	{
		public float SpinSpeed { get; set; }
	}
}
