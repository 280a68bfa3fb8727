/// <summary>
/// Ittle's animation states. PlayerAnimator appends a look direction to each state's name.
/// </summary>
public enum PlayerAnimation
{
	Standing,
	Walking,
	Pushing,
	StickUse,
	SwordUse,
	IceWandUse,
	TeleportWandUse,
	TeleportTargetUse,
	Knocked,
	Dying,
}
