/*
 * A boss's camera target point, its intro and death-animation flags, and two death-camera
 * callbacks.
 */
using UnityEngine;

public interface IBoss
{
	Vector2 CameraPosition { get; }
	bool IntroCutsceneDone { get; }
	bool DeathAnimationIsRunning { get; }

	void OnDeathCameraArrived();
	void OnDeathCameraMovementDone();
}
