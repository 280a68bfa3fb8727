namespace Input
{
	// Left: the button (a finger) went down. Drag: it is held. LeftUp: one was let go.
	// Cancel: it is held, but the press began before the last Manager.Reset (its LeftUp goes to the layer it began in).
	public enum MouseMode
	{
		Left,
		Drag,
		LeftUp,
		Cancel,
	}
}
