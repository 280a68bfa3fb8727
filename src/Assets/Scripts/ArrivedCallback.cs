/*
 * A callback handed a tile, as a Point, on arrival.
 */
using Core;

public delegate void ArrivedCallback(Point tile);
