/*
 * Endpoint kinds that WorldFactory parses by name from each entry's type.
 */
namespace World
{
	public enum TransportationObjectType
	{
		EdgeScroll,
		Door,
		Stair,
		Warp,
		AreaTransition,
		DropPort
	}
}
