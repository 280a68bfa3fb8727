/*
 * What the rest of the game sees of the world: the active zone, floor and room, the transition
 * state, and calls to change or restart rooms and to register objects for transition callbacks.
 * IttleWorld calls Tick once per frame.
 */
using Core;
using UnityEngine;

namespace World.Interfaces
{
	public interface IWorld
	{
		IZone ActiveZone { get; }
		IFloor ActiveFloor { get; }
		IRoom ActiveRoom { get; }
		IRoomID ActiveRoomID { get; }
		int ActiveTilesetIndex { get; }
		Texture RoomMeshTileset { get; }
		float TimeForLoadingPerFrame { get; }
		bool TransitionActive { get; }
		ITransportationObject LastUsedEntryObject { get; }
		IItansShoppe ItansShoppe { get; set; }

		TileType GetTileTypeAt(Point tile);
		void AddObject(IWorldObject worldObject);
		void RemoveObject(IWorldObject worldObject);
		void ChangeRoom(ITransportationObject triggeredObject);
		void RestartRoom(bool instant = false);
		void Tick();
	}
}
