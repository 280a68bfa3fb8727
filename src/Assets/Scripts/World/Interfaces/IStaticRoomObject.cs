/*
 * A room's stored object description, which creates and destroys its live instance.
 */
namespace World.Interfaces
{
	public interface IStaticRoomObject : IRoomObjectTransitions
	{
		ObjectType Type { get; }
		IRoomObject CreateObject(IRoom room);
		void Destroy(IRoom room);
	}
}
