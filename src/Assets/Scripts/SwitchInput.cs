using UnityEngine;

// Shows its renderers only when the game is played with the kind of input they picture.
public class SwitchInput : MonoBehaviour
{
	public enum InputKind
	{
		Keyboard,
		Gamepad,
		Touch,
	}

	[SerializeField]
	private InputKind _kind;

	public static InputKind Current
	{
		get
		{
			if (Platform.HasTouch)
			{
				return InputKind.Touch;
			}
			return Platform.IsOuya ? InputKind.Gamepad : InputKind.Keyboard;
		}
	}

	public void Refresh()
	{
		foreach (var renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.enabled = _kind == Current;
		}
	}
}
