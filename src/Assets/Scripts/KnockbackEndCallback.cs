/// <summary>
/// A callback type that takes no arguments and returns nothing, named for knockback ending.
/// </summary>
public delegate void KnockbackEndCallback();
