/*
 * Shows the control help until accept or attack is pressed and released, or the back action runs.
 * It then hides itself and calls onDone once. A press already held when it opens is ignored until
 * released.
 */
using UnityEngine;
using Core.Utility;

public class ControlHelpScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();

	private OnDoneFunc onDone;
	private bool showing;
	private bool waitForNeutral;
	private bool pressed;

	private void Awake()
	{
		Misc.SetActiveRecursively(gameObject, false);
	}

	public void Show(OnDoneFunc onDone)
	{
		this.onDone = onDone;
		// A second Show while showing only replaces the callback.
		if (showing)
		{
			return;
		}
		showing = true;
		waitForNeutral = true;
		pressed = false;
		Misc.SetActiveRecursively(gameObject, true);
		BackButton.PushBackAction(Close);
	}

	private void Close()
	{
		BackButton.PopBackAction(Close);
		showing = false;
		Misc.SetActiveRecursively(gameObject, false);
		OnDoneFunc done = onDone;
		onDone = null;
		if (done != null)
		{
			done();
		}
	}

	private void Update()
	{
		if (!showing)
		{
			return;
		}
		bool accept = UnityEngine.Input.GetButton("MenuAccept") || UnityEngine.Input.GetButton("Attack");
		if (waitForNeutral)
		{
			// Keeps waiting while an earlier press is still held.
			waitForNeutral = accept;
		}
		else if (pressed && !accept)
		{
			// Closes on release, so the press does not reach the menu below.
			Close();
		}
		else
		{
			pressed = accept;
		}
	}
}
