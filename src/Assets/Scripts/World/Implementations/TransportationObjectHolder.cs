/*
 * Records one end of a room change: its kind, room, player position and the other end as Target,
 * plus the door or stair it belongs to. It serves as ITransportationObject and, for edge scrolls
 * only, as its own IEdgeScroll.
 */
using UnityEngine;
using World.Interfaces;

namespace World.Implementations
{
	public class TransportationObjectHolder : ITransportationObject, IEdgeScroll
	{
		public TransportationObjectHolder(TransportationObjectType type, IRoomID roomID, Vector2 playerPosition)
		{
			TransportationType = type;
			RoomID = roomID;
			PlayerPosition = playerPosition;
		}

		public TransportationObjectType TransportationType { get; private set; }
		public IRoomID RoomID { get; private set; }
		public Vector2 PlayerPosition { get; private set; }
		public ITransportationObject Target { get; set; }
		public IDoor Door { get; set; }
		public NewStair Stair { get; set; }
		public bool IsReallyReload { get; set; }

		public IEdgeScroll EdgeScroll
		{
			// Only edge-scroll holders expose themselves here; all others give null.
			get { return TransportationType == TransportationObjectType.EdgeScroll ? this : null; }
		}

		public ITransportationObject LinkedObject { get { return Target; } }

		public TransportationObjectHolder CreateReload()
		{
			// Copies every value except Target, which stays null, and marks the copy as a reload.
			TransportationObjectHolder reload = new TransportationObjectHolder(TransportationType, RoomID, PlayerPosition);
			reload.Door = Door;
			reload.Stair = Stair;
			reload.IsReallyReload = true;
			return reload;
		}
	}
}
