/// <summary>
/// Carries out a command given as a string, for the trigger group passed in.
/// </summary>
public interface ITriggeredEventExecutor
{
	void Execute(string command, World.Interfaces.ITriggerGroup triggerGroup);
}
