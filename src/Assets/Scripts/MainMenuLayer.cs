/*
 * One screen of the main menu, with its selectables on an integer grid; Tick moves the selection
 * by looking up the neighbouring cell. Begin runs each time the controller opens the layer: it
 * rebuilds the live list from the children, hides those the controller disables, and pushes the
 * back action. End must follow to pop it again.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utility;

public class MainMenuLayer : MonoBehaviour
{
	[SerializeField] private MainMenuSelectable _firstSelectable;

	private readonly List<MainMenuSelectable> selectables = new List<MainMenuSelectable>();
	private MainMenuSelectable currentSelectable;
	/// <summary>
	/// While true, stick input is ignored until both axes are back within 0.3, so each push moves
	/// one step; it is set in Begin and after each move.
	/// </summary>
	private bool waitForNeutral;

	public MainMenuSelectable Selected { get { return currentSelectable; } }

	public virtual void Begin(MainMenuController controller)
	{
		selectables.Clear();
		foreach (MainMenuSelectable selectable in GetComponentsInChildren<MainMenuSelectable>())
		{
			if (controller.CheckSelectableForDisable(selectable))
			{
				Misc.SetActiveRecursively(selectable.gameObject, false);
			}
			else
			{
				selectable.Begin();
				selectables.Add(selectable);
			}
		}
		// Starts on _firstSelectable unless it was disabled, then the first child found, then
		// nothing, in which case Tick does nothing.
		currentSelectable = selectables.Contains(_firstSelectable) ? _firstSelectable : (selectables.Count > 0 ? selectables[0] : null);
		if (currentSelectable != null)
		{
			currentSelectable.Select();
		}
		waitForNeutral = true;
		BackButton.PushBackAction(OnBack);
	}

	public void Tick()
	{
		if (currentSelectable == null)
		{
			return;
		}
		float horizontal = UnityEngine.Input.GetAxisRaw("Horizontal");
		float vertical = UnityEngine.Input.GetAxisRaw("Vertical");
		if (waitForNeutral)
		{
			waitForNeutral = Mathf.Abs(horizontal) > 0.3f || Mathf.Abs(vertical) > 0.3f;
		}
		else if (horizontal < -0.3f)
		{
			MoveX(-1);
		}
		else if (horizontal > 0.3f)
		{
			MoveX(1);
		}
		else if (vertical < -0.3f)
		{
			MoveY(-1);
		}
		else if (vertical > 0.3f)
		{
			MoveY(1);
		}

		// Runs after any move this frame, so accept applies to the newly selected item.
		if (UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetButtonDown("Attack"))
		{
			currentSelectable.Function();
		}

		foreach (MainMenuSelectable selectable in selectables)
		{
			selectable.Tick();
		}
	}

	public void End()
	{
		BackButton.PopBackAction(OnBack);
		foreach (MainMenuSelectable selectable in selectables)
		{
			selectable.End();
		}
	}

	/// <summary>
	/// With no neighbour on that side, the sideways push goes to the item itself as Increase or
	/// Decrease, such as to change a slider's value.
	/// </summary>
	private void MoveX(int step)
	{
		waitForNeutral = true;
		MainMenuSelectable selectable = SelectableAt(currentSelectable.X + step, currentSelectable.Y);
		if (selectable != null)
		{
			Select(selectable);
		}
		else if (step > 0)
		{
			currentSelectable.Increase();
		}
		else
		{
			currentSelectable.Decrease();
		}
	}

	private void MoveY(int step)
	{
		waitForNeutral = true;
		MainMenuSelectable selectable = SelectableAt(currentSelectable.X, currentSelectable.Y + step);
		if (selectable != null)
		{
			Select(selectable);
		}
	}

	private void Select(MainMenuSelectable selectable)
	{
		currentSelectable.Unselect();
		currentSelectable = selectable;
		currentSelectable.Select();
		MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
	}

	/// <summary>
	/// Returns the first live item at the cell, or null.
	/// </summary>
	private MainMenuSelectable SelectableAt(int x, int y)
	{
		foreach (MainMenuSelectable selectable in selectables)
		{
			if (selectable.X == x && selectable.Y == y)
			{
				return selectable;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs the first item marked IsBack; a layer without one ignores the back button.
	/// </summary>
	private void OnBack()
	{
		foreach (MainMenuSelectable selectable in selectables)
		{
			if (selectable.IsBack)
			{
				selectable.Function();
				return;
			}
		}
	}
}
