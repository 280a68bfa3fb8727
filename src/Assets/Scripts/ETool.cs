/// <summary>
/// The three tools; HUD.MaybeShowToolHint indexes _toolHints by their value.
/// </summary>
public enum ETool
{
	FireSword,
	IceWand,
	TeleportWand,
}
