/*
 * One switch of a trigger group. Activate sets its flag and has the group check whether all
 * switches are on. Deactivate only clears the flag and leaves a completed group completed.
 */
using World.Interfaces;

namespace World.Implementations
{
	public class Trigger : ITrigger
	{
		private TriggerGroup group;

		public Trigger(TriggerGroup group)
		{
			this.group = group;
		}

		public ITriggerGroup Group { get { return group; } }
		public bool IsActivated { get; private set; }
		public bool IsGroupActivated { get { return group.IsAllTriggersOn; } }
		public bool HaveLinkedGates { get { return group.HaveLinkedGates; } }

		public void Activate()
		{
			IsActivated = true;
			group.CheckTriggers();
		}

		public void Deactivate()
		{
			IsActivated = false;
		}
	}
}
