namespace Input
{
	// The input layer whose bindings are live. Names that share a value are one layer:
	// the world, its HUD and menus (pause, Tippsie) take input together, the map owns the Services bindings.
	public enum Layer
	{
		World,
		Map,
		Chest,
		PauseMenu,
		PreCutscene,
		Cutscene,
		MainMenu,
		Ignore,
		Zero = World,
		One = World,
		Menu = World,
		HUD = World,
		Services = Map,
	}
}
