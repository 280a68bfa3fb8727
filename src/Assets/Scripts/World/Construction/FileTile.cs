/*
 * A parsed entry or object line: its room, tile and variables.
 */
namespace World.Construction
{
	public class FileTile
	{
		public int Line;
		public Implementations.Room Room;
		public string Type;
		public string Name;
		public int X;
		public int Y;
		public Variable[] Variables;
	}
}
