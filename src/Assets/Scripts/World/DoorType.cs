/*
 * Four door kinds, Open to Bomb, valued 0 to 3 in order.
 */
namespace World
{
	public enum DoorType
	{
		Open,
		Locked,
		Monster,
		Bomb
	}
}
