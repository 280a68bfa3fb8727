/*
 * Identifies a room by the setup data it carries.
 */
namespace World.Interfaces
{
	public interface IRoomID
	{
		RoomSetupData Data { get; }
	}
}
