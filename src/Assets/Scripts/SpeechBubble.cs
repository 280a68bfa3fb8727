/*
 * Activate sets the text, shows the bubble and clears Ended before any pop, while Deactivate hides
 * it at once or shrinks it from its current scale, and only a shrink that reaches zero calls Hide.
 * Both stop the running pop first, so at most one runs. LateUpdate slides the tail to the target's
 * x each frame.
 */
using System.Collections;
using Core;
using Coroutines;
using UnityEngine;

// A speech bubble showing a localised message over whoever speaks; its tail points down at the speaker.
// Shown with animate, it pops in; hidden without quickRemove, it pops out. Ended: nothing is shown any more.
public class SpeechBubble : MonoBehaviour
{
	private const float PopTime = 0.15f;

	[SerializeField]
	private ConfigText _text;
	[SerializeField]
	private Transform _tail;

	private Transform tailTarget;
	private ICoroutineID popCoroutine;

	public bool Ended { get; private set; } = true;
	public bool IsItan { get; set; }

	private void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Activate(string messageID, Vector3 position, Transform tailTarget, bool animate = true)
	{
		transform.position = position;
		SetTail(tailTarget);
		Activate(messageID, animate);
	}

	public void Activate(string messageID, bool animate = true)
	{
		_text.String = messageID;
		gameObject.SetActive(true);
		Ended = false;

		// A shrink left running would end in Hide and close the bubble just shown.
		popCoroutine.Stop();
		popCoroutine = null;
		if (animate)
			popCoroutine = Services.CoroutineManager.StartCoroutine(Pop(0f, 1f, false));
		else
			transform.localScale = Vector3.one;
	}

	public void Deactivate(bool quickRemove, bool autoDestroy = false)
	{
		popCoroutine.Stop();
		popCoroutine = null;

		// An ended bubble has nothing to shrink, so it is hidden at once.
		if (quickRemove || Ended)
			Hide(autoDestroy);
		else
			popCoroutine = Services.CoroutineManager.StartCoroutine(Pop(transform.localScale.x, 0f, autoDestroy));
	}

	public void SetTail(Transform target)
	{
		tailTarget = target;
	}

	private void LateUpdate()
	{
		if (tailTarget != null)
			_tail.position = new Vector3(tailTarget.position.x, _tail.position.y, _tail.position.z);
	}

	private IEnumerator Pop(float from, float to, bool autoDestroy)
	{
		for (float counter = 0f; counter < PopTime; counter += Constants.Elapsed)
		{
			// The bubble can be destroyed mid-pop, and Unity's == then reports it as null.
			if (this == null)
				yield break;

			transform.localScale = Vector3.one * Mathf.Lerp(from, to, counter / PopTime);
			yield return null;
		}

		popCoroutine = null;
		if (this == null)
			yield break;

		// Sets the exact end scale, because the loop stops before counter reaches PopTime.
		transform.localScale = Vector3.one * to;
		if (to == 0f)
			Hide(autoDestroy);
	}

	private void Hide(bool autoDestroy)
	{
		Ended = true;
		if (this == null)
			return;

		gameObject.SetActive(false);
		if (autoDestroy)
			Destroy(gameObject);
	}
}
