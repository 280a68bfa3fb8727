/// <summary>
/// A callback type that takes no arguments and returns nothing, named for invincibility starting.
/// </summary>
public delegate void InvincibleStartCallback();
