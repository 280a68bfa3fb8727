/*
 * A switch that turns on or off and reads its group's state.
 */
namespace World.Interfaces
{
	public interface ITrigger
	{
		ITriggerGroup Group { get; }
		bool IsActivated { get; }
		bool IsGroupActivated { get; }
		bool HaveLinkedGates { get; }

		void Activate();
		void Deactivate();
	}
}
