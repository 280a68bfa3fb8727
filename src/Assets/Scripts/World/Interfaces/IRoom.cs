/*
 * A loaded room instance: loaded in batches or all at once, holding its objects, and driven by the
 * world through pre-exit, exit and enter phases. Each phase is a begin call, ticks with progress
 * f, and an end call. Destroy with withMat also releases the room's materials.
 */
using UnityEngine;

namespace World.Interfaces
{
	public interface IRoom
	{
		Transform Transform { get; }
		IRoomID RoomID { get; }
		bool HaveFinishedLoading { get; }

		float LoadNextBatch();
		void LoadAll();
		void Destroy(bool withMat);

		void AddObject(IRoomObjectTransitions obj);
		void RemoveObject(IRoomObjectTransitions obj);
		void DeactivateAllEnemies(object exception = null);

		void EnterTransitionBegin(ITransportationObject entryObject);
		void EnterTransitionTick(float f);
		void EnterTransitionEnd();
		void PreExitBegin(ITransportationObject triggeredObject);
		void PreExitTick(float f);
		void PreExitEnd();
		void ExitTransitionBegin(ITransportationObject triggeredObject);
		void ExitTransitionTick(float f);
		void ExitTransitionEnd();
	}
}
