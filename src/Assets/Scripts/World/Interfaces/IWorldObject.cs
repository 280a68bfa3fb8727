/*
 * Callbacks for objects registered with the world, listed in the order a transition calls them:
 * the pre-phase, then either the three room-scroll calls or the six zone-fade calls.
 */
namespace World.Interfaces
{
	public interface IWorldObject
	{
		void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom);
		void PreRoomTransitionTick(float f);
		void PreRoomTransitionEnd();

		void RoomTransitionBegin(ITransportationObject triggeredObject);
		void RoomTransitionTick(float f);
		void RoomTransitionEnd();

		void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom);
		void ZoneTransitionFadeOutTick(float f);
		void ZoneTransitionFadeOutEnd();
		void ZoneTransitionFadeInBegin();
		void ZoneTransitionFadeInTick(float f);
		void ZoneTransitionEnd();
	}
}
