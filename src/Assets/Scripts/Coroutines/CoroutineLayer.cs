namespace Coroutines
{
	// The layers of the coroutines, lowest first. Manager.PauseAllExcept(layer) pauses the layers below the given
	// one and runs it and the ones above. Default is the layer PauseAllExcept made current when it starts.
	public enum CoroutineLayer
	{
		Default = -1,
		Zero = 0,
		PostZero = 1,
		One = 2,
		Two = 3,
		Three = 4,
		Four = 5,
		Five = 6,
		PostFive = 7,
		Music = 8,
		PostUpdate = 9,
		Misc = 10,
	}
}
