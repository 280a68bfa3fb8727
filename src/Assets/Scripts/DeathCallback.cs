/// <summary>
/// A delegate that takes no parameters and returns nothing.
/// </summary>
public delegate void DeathCallback();
