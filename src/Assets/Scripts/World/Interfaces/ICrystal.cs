/*
 * Marker interface: a trigger object with no members of its own.
 */
namespace World.Interfaces
{
	public interface ICrystal : ITriggerObject
	{
	}
}
