/// <summary>
/// The states that begin a Jenny's animation name, ahead of its look direction.
/// </summary>
public enum JennyAnimation
{
	Walk,
	Attack,
	Special,
	Frozen,
	Die
}
