/*
 * A card's title and text, as keys that ConfigText localises.
 */
using UnityEngine;

public class CardItem : MonoBehaviour
{
	[SerializeField] private string _title;
	[SerializeField] private string _text;

	public string Title { get { return _title; } }
	public string Text { get { return _text; } }
}
