/// <summary>
/// A callback type that takes no arguments and returns nothing, named for melting.
/// </summary>
public delegate void MeltedCallback();
