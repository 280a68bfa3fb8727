/*
 * Marker interface for room objects; it declares nothing of its own.
 */
namespace World.Interfaces
{
	public interface ITriggeredEvent : IRoomObject
	{
	}
}
