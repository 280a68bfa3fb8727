/// <summary>
/// A callback type that takes no arguments and returns nothing, named for knockback starting.
/// </summary>
public delegate void KnockbackStartCallback();
