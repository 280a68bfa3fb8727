/// <summary>
/// A handler that takes no arguments and returns nothing.
/// </summary>
public delegate void TeleportCallback();
