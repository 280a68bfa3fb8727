namespace Input
{
	// Left: the button went down. Drag: it is held. LeftUp: it was let go.
	// Cancel: it is held, but the press began before the last Manager.Reset (it ends without a LeftUp).
	public enum MouseMode
	{
		Left,
		Drag,
		LeftUp,
		Cancel,
	}
}
