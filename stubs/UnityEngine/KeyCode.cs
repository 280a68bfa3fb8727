// Stand-in for UnityEngine.KeyCode (Unity engine): the key codes the game reads, with the engine's values.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		A = 97,
		D = 100,
		S = 115,
		W = 119,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F5 = 286,
		Menu = 319,
		Joystick1Button8 = 358,
		Joystick1Button9 = 359,
		Joystick1Button10 = 360,
		Joystick1Button11 = 361
	}
}
