/*
 * One page of the pause menu. In Awake it collects every PauseMenuObject among its children;
 * PauseMenuSelectable items among them are addressed by grid X,Y. Begin starts each object that
 * passes the controller's disable check, hides the selectables that fail it, and highlights the
 * current selection. Tick moves the selection from the stick or the Ouya buttons, runs the
 * selected item's command on accept, and ticks every object. Escape and the back button run the
 * layer's escape command through PauseMenuController, and End unregisters the back action and ends
 * every object.
 */
using UnityEngine;

using Core.Utility;

public class PauseMenuLayer : MonoBehaviour
{
	#region Enums
	public enum Layer
	{
		Start,
		Options,
		
		_NUM
	}
	#endregion
	// In me.
	PauseMenuObject[] layerObjects;
	
	/// <summary>
	/// Starting selection set in the inspector. X, Y, Begin and Tick all dereference it, so it must
	/// be set.
	/// </summary>
	[SerializeField]
	PauseMenuSelectable currentSelectable = null;
	
	[SerializeField]
	string _escapeCommand;
	
	/// <summary>
	/// Set after each move or value step. Tick clears it only once input is back inside the 0.3
	/// dead zone, so holding a direction moves one step, not one step per frame.
	/// </summary>
	bool waitForNeutral = false;
	
	#region Setters & Getters
	public int X
	{
		get
		{
			return currentSelectable.X;
		}
		// If an item exists at (value, Y) the selection moves there. If not, the press becomes a
		// value step on the current item, e.g. X is 2 and X++ finds nothing at 3, so Increase runs
		// with the current item's command.
		set
		{
			PauseMenuSelectable selectable = IsThereSelectableAt(value, currentSelectable.Y);
			
			if (selectable != null)
			{
				if (currentSelectable != null)
				{
					currentSelectable.Unselect();
				}
				
				currentSelectable = selectable;
				selectable.Select();
				
				MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.GetComponent<Camera>());
				waitForNeutral = true;
			}
			else if (currentSelectable != null)
			{
				// Does this selectable implement the value representation?
				if (value - X > 0)
				{
					// Implements the value representation right.
					currentSelectable.Increase();
					waitForNeutral = true;
				}
				else
				{
					// Implements the value representation left.
					currentSelectable.Decrease();
					waitForNeutral = true;
				}
			}
		}
	}
	
	public int Y
	{
		get
		{
			return currentSelectable.Y;
		}
		// With no item at the target cell nothing happens, so vertical moves never change values.
		set
		{
			PauseMenuSelectable selectable = IsThereSelectableAt(currentSelectable.X, value);
			
			if (selectable != null)
			{
				if (currentSelectable != null)
				{
					currentSelectable.Unselect();
				}
				
				currentSelectable = selectable;
				selectable.Select();
				
				MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.GetComponent<Camera>());
				waitForNeutral = true;
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Children stay inactive until a Begin call activates them.
	/// </summary>
	void Awake()
	{
		layerObjects = GetComponentsInChildren<PauseMenuObject>();
		
		// Disable everything till start up.
		for (int i = 0; i < transform.GetChildCount(); i++)
		{
			transform.GetChild(i).gameObject.SetActiveRecursively(false);
		}
	}
	
	void OnDestroy()
	{
		BackButton.PopBackAction(OnBack);
	}
	
	/// <summary>
	/// Linear search over the collected objects. If two items share a cell, the first one found
	/// wins.
	/// </summary>
	PauseMenuSelectable IsThereSelectableAt(int x, int y)
	{
		foreach (PauseMenuObject menuObject in layerObjects)
		{
			PauseMenuSelectable selectable = menuObject as PauseMenuSelectable;
			
			if (selectable != null)
			{
				if (selectable.X == x && selectable.Y == y)
				{
					return selectable;
				}
			}
		}
		
		return null;
	}
	
	// Not inherited from PauseMenuObject - we need an PauseMenuController reference.
	public void Begin(PauseMenuController controller)
	{
		foreach (PauseMenuObject menuObject in layerObjects)
		{
			PauseMenuSelectable selectable = menuObject as PauseMenuSelectable;
			
			if (selectable != null)
			{
				if (controller.CheckSelectableForDisable(selectable) == false)
				{
					// Activate only if it can be selected.
					menuObject.Begin();
				}
				else
				{
					Misc.SetActiveRecursively(menuObject.gameObject, false);
				}
			}
			else
			{
				menuObject.Begin();
			}
		}
		
		currentSelectable.Select();
		
		BackButton.PushBackAction(OnBack);
	}
	
	#region Update
	/// <summary>
	/// Axis values beyond ±0.3 count as a press. The if/else chain handles at most one direction
	/// per frame.
	/// </summary>
	public void Tick()
	{
		// Browse menu.
		if (waitForNeutral == false)
		{
			if (Platform.IsOuya == false || Application.isEditor == true)
			{
				if (UnityEngine.Input.GetAxisRaw("Horizontal") < -0.3f)
				{
					X--;
				}
				else if (UnityEngine.Input.GetAxisRaw("Horizontal") > 0.3f)
				{
					X++;
				}
				else if (UnityEngine.Input.GetAxisRaw("Vertical") < -0.3f)
				{
					Y--;
				}
				else if (UnityEngine.Input.GetAxisRaw("Vertical") > 0.3f)
				{
					Y++;
				}
			}
			else
			{
				// Ouya L/R.
				if (UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") < -0.3f)
				{
					X--;
				}
				else if (UnityEngine.Input.GetAxisRaw("Joy1 Axis 1") > 0.3f)
				{
					X++;
				}
				else if (UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") < -0.3f)
				{
					Y--;
				}
				else if (UnityEngine.Input.GetAxisRaw("Joy1 Axis 2") > 0.3f)
				{
					Y++;
				}
				else if (UnityEngine.Input.GetKey(KeyCode.Joystick1Button8) == true)
				{
					Y++;
				}
				else if (UnityEngine.Input.GetKey(KeyCode.Joystick1Button9) == true)
				{
					Y--;
				}
				else if (UnityEngine.Input.GetKey(KeyCode.Joystick1Button10) == true)
				{
					X--;
				}
				else if (UnityEngine.Input.GetKey(KeyCode.Joystick1Button11) == true)
				{
					X++;
				}
			}
		}
		else
		{
			// Input is neutral only when every axis is within 0.3 and, on Ouya, none of buttons 8
			// to 11 is held.
			if (Platform.IsOuya == false || Application.isEditor == true)
			{
				if (Mathf.Abs(UnityEngine.Input.GetAxisRaw("Horizontal")) <= 0.3f &&
				    Mathf.Abs(UnityEngine.Input.GetAxisRaw("Vertical")) <= 0.3f)
				{
					waitForNeutral = false;
				}
			}
			else
			{
				// Ouya L/R.
				if (Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 1")) <= 0.3f &&
				    Mathf.Abs(UnityEngine.Input.GetAxisRaw("Joy1 Axis 2")) <= 0.3f &&
				    UnityEngine.Input.GetKey(KeyCode.Joystick1Button8) == false &&
				    UnityEngine.Input.GetKey(KeyCode.Joystick1Button9) == false &&
				    UnityEngine.Input.GetKey(KeyCode.Joystick1Button10) == false &&
				    UnityEngine.Input.GetKey(KeyCode.Joystick1Button11) == false)
				{
					waitForNeutral = false;
				}
			}
		}
		
		// Confirm.
		if (UnityEngine.Input.GetButtonDown("MenuAccept") == true || UnityEngine.Input.GetButtonDown("Attack"))
		{
			// Either MenuAccept or Attack activates the selected item.
			currentSelectable.Function();
		}
		
		foreach (PauseMenuObject menuObject in layerObjects)
		{
			menuObject.Tick();
		}
	}

	/// <summary>
	/// Ignores a null or empty escape command.
	/// </summary>
	public void OnBack()
	{
		if (string.IsNullOrEmpty(_escapeCommand) == false)
		{
			PauseMenuController.RunCommand(_escapeCommand);
			
			MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.GetComponent<Camera>());
		}
	}

	/// <summary>
	/// Skips only a null command, so an empty string still reaches RunCommand, where it matches no
	/// case.
	/// </summary>
	public void Escape()
	{
		if (_escapeCommand != null)
		{
			PauseMenuController.RunCommand(_escapeCommand);
			
			MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.GetComponent<Camera>());
		}
	}

	public void End()
	{
		// Pops the same back action that Begin pushed, keeping the BackButton stack balanced.
		BackButton.PopBackAction(OnBack);
		
		foreach (PauseMenuObject menuObject in layerObjects)
		{
			menuObject.End();
		}
	}
	#endregion
}
