/*
 * A zone as seen from outside: only its name.
 */
namespace World.Interfaces
{
	public interface IZone
	{
		string Name { get; }
	}
}
