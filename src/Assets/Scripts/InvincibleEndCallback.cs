/// <summary>
/// A callback type that takes no arguments and returns nothing, named for invincibility ending.
/// </summary>
public delegate void InvincibleEndCallback();
