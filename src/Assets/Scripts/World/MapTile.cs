namespace World
{
	// What a floor's map shows on a tile. EnemyMarker to EnemyMarker5x3 are the hidden-area markers, in the order of
	// Map.Marker.EMarker's HiddenSwamp1x3 to HiddenWest6x5.
	public enum MapTile
	{
		None,
		Chest,
		Gold,
		iZone,
		oZone,
		UnlockedDoorNorthSouth,
		UnlockedDoorEastWest,
		LockedDoorNorthSouth,
		LockedDoorEastWest,
		EnemyMarker,
		EnemyMarker5x3 = EnemyMarker + 14
	}
}
