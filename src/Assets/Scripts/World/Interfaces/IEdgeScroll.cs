/*
 * Gives the transport point an edge scroll leads to.
 */
namespace World.Interfaces
{
	public interface IEdgeScroll
	{
		ITransportationObject LinkedObject { get; }
	}
}
