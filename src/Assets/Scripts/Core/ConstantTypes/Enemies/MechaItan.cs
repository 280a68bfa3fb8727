namespace Core.ConstantTypes.Enemies
{
	public class MechaItan : Enemy
	{
		public float IntroMoveSpeed { get; init; }
		public int[] PhaseHealths { get; init; }
		public float ShadowAlpha { get; init; }
		public int FireMaxBombs { get; init; }
		public int FireIceMaxBombs { get; init; }
		public int FireIceMaxPancakes { get; init; }
		public int FirePortalMaxBombs { get; init; }
		public int FirePortalMaxPetalslugs { get; init; }
		public int IceMaxBombs { get; init; }
		public int IceMaxFishbuns { get; init; }
		public int PortalIceMaxPetalslugs { get; init; }
		public int PortalMaxTitans { get; init; }
	}
}
