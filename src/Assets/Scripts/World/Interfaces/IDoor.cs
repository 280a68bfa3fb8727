/*
 * A room object that also exposes the transport point it links to.
 */
namespace World.Interfaces
{
	public interface IDoor : IRoomObject
	{
		ITransportationObject LinkedDoor { get; }
	}
}
