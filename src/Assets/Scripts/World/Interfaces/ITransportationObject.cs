/*
 * One end of a room change: its kind, room, player position, the other end as Target, and its
 * door, stair or edge scroll.
 */
using UnityEngine;

namespace World.Interfaces
{
	public interface ITransportationObject
	{
		TransportationObjectType TransportationType { get; }
		IRoomID RoomID { get; }
		Vector2 PlayerPosition { get; }
		ITransportationObject Target { get; }
		IDoor Door { get; }
		NewStair Stair { get; }
		IEdgeScroll EdgeScroll { get; }
	}
}
