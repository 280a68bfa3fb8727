/*
 * Holds the cards in order; an index outside them throws.
 */
using UnityEngine;

public class CardHolder : MonoBehaviour
{
	[SerializeField] private CardItem[] _cards;

	public CardItem GetCardForIndex(int index)
	{
		return _cards[index];
	}
}
