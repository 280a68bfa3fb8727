/*
 * A menu item at a fixed grid cell. Activation and value steps forward its `_command` string to
 * PauseMenuController. The child named "Selector" serves as its highlight.
 */
using UnityEngine;

using Core.Utility;

public class PauseMenuSelectable : PauseMenuObject, IMenuSelectable
{
	[SerializeField]
	int _x = 0;
	public int X
	{
		get
		{
			return _x;
		}
	}
	
	[SerializeField]
	int _y = 0;
	public int Y
	{
		get
		{
			return _y;
		}
	}

	[SerializeField]
	MainMenuSelectable.DisableMode _disableMode;
	public MainMenuSelectable.DisableMode DisableMode
	{
		get
		{
			return _disableMode;
		}
	}

	/// <summary>
	/// Passed unchanged to RunCommand, Increase, Decrease or SetPercent, e.g. "goto Options" or
	/// "sound".
	/// </summary>
	public string _command;

	GameObject selector;
	
	public override void Begin()
	{
		// The selector is only looked up here, so Select before the first Begin shows nothing.
		Transform child = transform.Find("Selector");
		
		if (child != null)
		{
			selector = child.gameObject;
		}
		
		Unselect();
	}
	
	public override void Tick()
	{
	}
	
	public override void End()
	{
	}
	
	public void Select()
	{
		if (selector != null)
		{
			// The highlight stays hidden on touch devices even while the item is selected.
			Misc.SetActiveRecursively(selector, Platform.HasTouch == false);
		}
	}
	
	public void Unselect()
	{
		if (selector != null)
		{
			Misc.SetActiveRecursively(selector, false);
		}
	}
	
	public void Function()
	{
		PauseMenuController.RunCommand(_command);
	}
	
	public void Increase()
	{
		PauseMenuController.Increase(_command);
	}
	
	public void Decrease()
	{
		PauseMenuController.Decrease(_command);
	}
	
	public void SetPercent(float p)
	{
		PauseMenuController.SetPercent(_command, p);
	}
}
