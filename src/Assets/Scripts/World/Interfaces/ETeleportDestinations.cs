namespace World.Interfaces
{
	// Where Itan's shop sends Ittle: back to the main path, or with a tool she bought to its zone (the fly cutscene names
	// the zones: the fire sword's volcano, the portal wand's forest, the ice wand's temple).
	public enum ETeleportDestinations
	{
		MainPath,
		FireSword,
		PortalWand,
		IceWand,
		EntrancePathDead,
		EXIT_TO_PLAYER_TELEPORT_ROOM,
		EXIT_TO_TORIS_TOWN,
		Volcano = FireSword,
		Forest = PortalWand,
		Temple = IceWand,
	}
}
