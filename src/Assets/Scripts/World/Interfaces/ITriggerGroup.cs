/*
 * A numbered set of triggers whose completion raises AllTriggersActivated. It can also be
 * completed directly, by ActivateByBomb or ActivateByJennycide, and Reset turns it off again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace World.Interfaces
{
	public interface ITriggerGroup
	{
		event Action<ITriggerGroup> AllTriggersActivated;

		int GroupID { get; }
		bool IsAllTriggersOn { get; }
		List<ITriggerObject> TriggerObjects { get; }
		List<GameObject> PortalObjects { get; }

		void ActivateByBomb();
		void ActivateByJennycide();
		void Reset();
	}
}
