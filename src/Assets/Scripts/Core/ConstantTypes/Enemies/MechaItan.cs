/*
 * Extends Enemy with an intro speed, a per-phase health array, a shadow alpha and Max-named
 * counts. PhaseHealths stays null unless assigned, so indexing it then throws
 * NullReferenceException.
 */
namespace Core.ConstantTypes.Enemies
{
	public class MechaItan : Enemy
	{
		public float IntroMoveSpeed { get; set; }
		public int[] PhaseHealths { get; set; }
		public float ShadowAlpha { get; set; }
		public int FireMaxBombs { get; set; }
		public int FireIceMaxBombs { get; set; }
		public int FireIceMaxPancakes { get; set; }
		public int FirePortalMaxBombs { get; set; }
		public int FirePortalMaxPetalslugs { get; set; }
		public int IceMaxBombs { get; set; }
		public int IceMaxFishbuns { get; set; }
		public int PortalIceMaxPetalslugs { get; set; }
		public int PortalMaxTitans { get; set; }
	}
}
