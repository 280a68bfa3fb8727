/*
 * A handler that receives a Direction and returns nothing.
 */
using Core;

public delegate void StoppedCallback(Direction direction);
