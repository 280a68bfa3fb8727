/*
 * Shows a chosen set of cards: Activate sorts the indices, looks up each card and hands off to
 * CardInfoScreen with Deactivate as its callback. Deactivate hides the screen and calls the stored
 * callback.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utility;

public class MainMenuCardScreen : MonoBehaviour
{
	[SerializeField] private CardInfoScreen _realCardScreen;
	[SerializeField] private CardHolder _holder;

	public delegate void OnDoneFunc();
	private OnDoneFunc onDone;

	public void Activate(List<int> cardIndices, OnDoneFunc onDone = null)
	{
		this.onDone = onDone;

		List<CardItem> cards = new List<CardItem>();
		// Sorts the caller's list in place. The lowest index opens first, and an empty list throws
		// at cards[0].
		cardIndices.Sort();
		foreach (var i in cardIndices)
		{
			cards.Add(_holder.GetCardForIndex(i));
		}
		
		Misc.SetActiveRecursively(gameObject, true);

		_realCardScreen.Activate(_holder, cards[0], cards, new CardInfoScreen.OnDoneFunc(Deactivate));
	}

	public void Deactivate()
	{
		MenuSounds.Play(MenuSounds.ProgressSound, Camera.main);
		Misc.SetActiveRecursively(gameObject, false);

		// Clears the callback before invoking it, so a repeated Deactivate does not run it twice.
		OnDoneFunc delegateCopy = onDone;
		onDone = null;
		if (delegateCopy != null)
		{
			delegateCopy();
		}
	}
}
