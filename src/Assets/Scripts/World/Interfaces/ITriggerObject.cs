/*
 * A room object that carries a trigger.
 */
namespace World.Interfaces
{
	public interface ITriggerObject : IRoomObject
	{
		ITrigger Trigger { get; }
	}
}
