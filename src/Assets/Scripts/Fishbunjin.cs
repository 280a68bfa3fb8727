using UnityEngine;

// The fish boss. Only Tippsie's tips name it; no fight of it is among the game's files, so it stays abstract.
public abstract class Fishbunjin : Enemy, IBoss
{
	public abstract Vector2 CameraPosition { get; }
	public abstract bool IntroCutsceneDone { get; }
	public abstract bool DeathAnimationIsRunning { get; }

	public abstract void OnDeathCameraArrived();
	public abstract void OnDeathCameraMovementDone();
}
