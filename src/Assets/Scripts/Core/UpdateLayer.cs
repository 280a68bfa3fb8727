namespace Core
{
	// The layers of the update loop, lowest first. UpdateManager.PauseAllExcept(layer) pauses the layers below
	// the given one and runs it and the ones above; the named layers of the game world are the layer Zero.
	public enum UpdateLayer
	{
		Zero = 0,
		Menu = 1,
		PostZero = 2,
		One = 3,
		Two = 4,
		Three = 5,
		Four = 6,
		PostFive = 7,
		Ten = 8,
		WHEN_PAUSED = 9,

		World = Zero,
		Gameplay = Zero,
		Core = Zero,
		AI = Zero,
		Player = Zero,
		Active = Zero,
		PrePhysics = Zero,
	}
}
