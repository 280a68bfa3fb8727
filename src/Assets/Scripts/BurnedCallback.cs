// Returns true when the burn was handled and the fire damage is not taken.
public delegate bool BurnedCallback();
