/*
 * Lists input actions; Pressed is the only one.
 */
namespace Input
{
	public enum InputAction
	{
		Pressed,
	}
}
