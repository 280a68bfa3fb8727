/*
 * Shows a card's title and text, and the player can page left and right through the card list.
 * With an onDone it reads the input itself. It closes on a released accept or attack, or on the
 * back action, and then calls onDone once.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utility;

public class CardInfoScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();

	[SerializeField] private ConfigText _title;
	[SerializeField] private ConfigText _text;

	private List<CardItem> cards;
	private CardItem card;
	private OnDoneFunc onDone;
	/// <summary>
	/// Input is ignored until accept is released and the stick is within 0.3 of centre. This holds
	/// after opening and after each page turn, so one push turns one page.
	/// </summary>
	private bool waitForNeutral;
	private bool pressed;

	public bool Active { get; private set; }

	// Shown from a chest (no onDone), the info screen around it reads the input and closes it.
	public void Activate(CardHolder holder, CardItem card, List<CardItem> cards, OnDoneFunc onDone)
	{
		this.cards = cards;
		this.onDone = onDone;
		Active = true;
		Misc.SetActiveRecursively(gameObject, true);
		Show(card);
		waitForNeutral = true;
		pressed = false;
		if (onDone != null)
		{
			BackButton.PushBackAction(Close);
		}
	}

	public void Deactivate()
	{
		BackButton.PopBackAction(Close);
		Active = false;
		Misc.SetActiveRecursively(gameObject, false);
	}

	private void Show(CardItem card)
	{
		this.card = card;
		_title.String = card.Title;
		_text.String = card.Text;
	}

	private void Close()
	{
		Deactivate();
		OnDoneFunc done = onDone;
		onDone = null;
		if (done != null)
		{
			done();
		}
	}

	private void Update()
	{
		if (!Active || onDone == null)
		{
			return;
		}
		bool accept = UnityEngine.Input.GetButton("MenuAccept") || UnityEngine.Input.GetButton("Attack");
		float horizontal = UnityEngine.Input.GetAxisRaw("Horizontal");
		if (waitForNeutral)
		{
			waitForNeutral = accept || Mathf.Abs(horizontal) > 0.3f;
			return;
		}
		if (pressed)
		{
			// Closes on release, so the press does not reach the menu that opened it.
			if (!accept)
			{
				Close();
			}
			return;
		}
		if (accept)
		{
			pressed = true;
		}
		else if (horizontal < -0.3f)
		{
			Page(-1);
		}
		else if (horizontal > 0.3f)
		{
			Page(1);
		}
	}

	private void Page(int step)
	{
		waitForNeutral = true;
		// Paging past either end does nothing: with 3 cards, index 2 plus 1 gives 3, which is out
		// of range, so no card changes and no sound plays.
		int index = cards.IndexOf(card) + step;
		if (index >= 0 && index < cards.Count)
		{
			Show(cards[index]);
			MenuSounds.Play(MenuSounds.BrowseSound, Camera.main);
		}
	}
}
