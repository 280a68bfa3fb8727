/*
 * A room object with a transform that builds and removes its visuals in an owning room.
 */
using Core;
using UnityEngine;

namespace World.Interfaces
{
	public interface IRoomObject : IRoomObjectTransitions
	{
		Transform Transform { get; }
		void CreateVisuals(Point tilePosition, IRoom owningRoom);
		void DestroyVisuals(IRoom owningRoom);
	}
}
