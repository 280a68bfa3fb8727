/// <summary>
/// Anything with a named animation that callers can both read and replace.
/// </summary>
public interface IAnimatedTile
{
	string Animation { get; set; }
}
