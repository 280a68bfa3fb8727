/*
 * A main menu entry at grid position X, Y that forwards its command string to MainMenuController
 * when it is activated, raised, lowered or set to a percentage. It shows selection by animating
 * its child sprites. Awake records the base scale, and Begin records the base position and the
 * sprite list, so Begin must run before Select, Unselect or End.
 */
using UnityEngine;

public class MainMenuSelectable : MonoBehaviour, IMenuSelectable {
	public enum DisableMode
	{
		None,
		IfNoCards,
		IfNoGallery,
		IfNoTimes,
		IfOuya,
		IfNoLeaderboards,
		IfNoTouchControl,
		IfTouch,
		IfNotAndroid,
		IfAndroidSignedIn,
		IfIPadSignedIn,
		IfAnySignedIn,
		IfTouchControl,
		IfNoDebug,
	}
	
	[SerializeField] private int _x;
	[SerializeField] private int _y;
	[SerializeField] private string _command;
	[SerializeField] private DisableMode _disableMode;
	[SerializeField] private bool _reverseDisable;
	[SerializeField] private bool _isBack;
	private Vector3 startPosition;
	private Vector3 startScale;
	private PackedSprite[] sprites;
	
	public int X { get { return _x; } }
	public int Y { get { return _y; } }
	public bool IsBack { get { return _isBack; } }
	
	private void Awake()
	{
		startScale = transform.localScale;
	}
	
	public void Begin()
	{
		startPosition = transform.localPosition;
		sprites = gameObject.GetComponentsInChildren<PackedSprite>();
		foreach (PackedSprite sprite in sprites)
			sprite.PlayAnim(0);
		Unselect ();
	}
	
	public void Tick()
	{
	}
	
	public void End()
	{
		transform.localPosition = startPosition;
	}
	
	public void Select()
	{
		foreach (PackedSprite sprite in sprites)
			sprite.PlayAnim(0);
		// On touch platforms only the animation changes. Otherwise the entry grows 1.25 times, so
		// a scale of 2 becomes 2.5, and it shifts 0.2 along negative z.
		if (!Platform.HasTouch)
		{
			transform.localScale = new Vector3(1.25f * startScale.x, 1.25f * startScale.y, 1.25f * startScale.z);
			transform.localPosition = startPosition + new Vector3(0f, 0f, -0.2f);
		}
	}
	
	public void Unselect()
	{
		foreach (PackedSprite sprite in sprites)
			sprite.PauseAnim();
		// Restores the scale and position captured in Awake and Begin, which undoes Select.
		transform.localScale = new Vector3(1f * startScale.x, 1f * startScale.y, 1f * startScale.z);
		transform.localPosition = startPosition;
	}
	
	public void Function()
	{
		MainMenuController.RunCommand(_command, gameObject);
	}
	
	public void Increase()
	{
		MainMenuController.Increase(_command);
	}
	
	public void Decrease()
	{
		MainMenuController.Decrease(_command);
	}
	
	public void SetPercent(float p)
	{
		MainMenuController.SetPercent(_command, p);
	}
	
	public DisableMode Disable { get { return _disableMode; } }
	public bool ReverseDisable { get { return _reverseDisable; } }
}
