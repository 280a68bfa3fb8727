/*
 * Groups switches that together complete something. Each trigger calls CheckTriggers when
 * activated. Once every trigger is on, or ActivateByBomb or ActivateByJennycide forces it, the
 * group sets IsAllTriggersOn and raises AllTriggersActivated, once. Reset turns the group and its
 * triggers off again and replays room entry on its trigger objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using World.Interfaces;

namespace World.Implementations
{
	public class TriggerGroup : ITriggerGroup
	{
		public TriggerGroup(int groupID, bool haveLinkedGates)
		{
			GroupID = groupID;
			HaveLinkedGates = haveLinkedGates;
			Triggers = new List<Trigger>();
			TriggerObjects = new List<ITriggerObject>();
			PortalObjects = new List<GameObject>();
		}

		public event Action<ITriggerGroup> AllTriggersActivated;

		public int GroupID { get; private set; }
		public bool HaveLinkedGates { get; private set; }
		public bool IsAllTriggersOn { get; private set; }
		public List<Trigger> Triggers { get; private set; }
		public List<ITriggerObject> TriggerObjects { get; private set; }
		public List<GameObject> PortalObjects { get; private set; }

		public Trigger AddTrigger()
		{
			Trigger trigger = new Trigger(this);
			Triggers.Add(trigger);
			return trigger;
		}

		/// <summary>
		/// Sets the flag without raising AllTriggersActivated, and it also keeps Complete from
		/// raising it later.
		/// </summary>
		public void Unlock()
		{
			IsAllTriggersOn = true;
		}

		public void ActivateByBomb()
		{
			Complete();
		}

		public void ActivateByJennycide()
		{
			Complete();
		}

		public void Reset()
		{
			IsAllTriggersOn = false;
			foreach (Trigger trigger in Triggers)
				trigger.Deactivate();

			// The room's trigger objects are set again as on entering the room (a boss has them locked and reset).
			foreach (ITriggerObject triggerObject in TriggerObjects.ToArray())
			{
				triggerObject.PreExitBegin();
				triggerObject.EnterTransitionBegin();
				triggerObject.EnterTransitionEnd();
			}
		}

		public void CheckTriggers()
		{
			// A group with no triggers is never completed through CheckTriggers.
			if (Triggers.Count == 0)
				return;

			foreach (Trigger trigger in Triggers)
			{
				if (!trigger.IsActivated)
					return;
			}

			Complete();
		}

		private void Complete()
		{
			// Keeps the event to one raise per completion; only Reset clears the flag again.
			if (IsAllTriggersOn)
				return;

			IsAllTriggersOn = true;

			if (AllTriggersActivated != null)
				AllTriggersActivated(this);
		}
	}
}
