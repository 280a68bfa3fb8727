/*
 * Anything that can be moved to a given tile, given as a Point.
 */
using Core;

public interface ITeleportable
{
	void Teleport(Point tile);
}
