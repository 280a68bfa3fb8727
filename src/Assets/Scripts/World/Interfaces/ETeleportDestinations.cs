namespace World.Interfaces
{
	public enum ETeleportDestinations
	{
		MainPath,
		Forest,
		Temple,
		Volcano,
		FireSword,
		PortalWand,
		IceWand,
		EntrancePathDead,
		EXIT_TO_PLAYER_TELEPORT_ROOM,
		EXIT_TO_TORIS_TOWN
	}
}
