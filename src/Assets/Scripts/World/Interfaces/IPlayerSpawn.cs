/*
 * A room object that places the player at a tile in a starting room.
 */
using Core;

namespace World.Interfaces
{
	public interface IPlayerSpawn : IRoomObject
	{
		void SpawnPlayer(Point tilePosition, IRoom startingRoom);
	}
}
