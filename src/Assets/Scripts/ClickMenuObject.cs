/*
 * Forwards clicks to this object's MainMenuSelectable, or its PauseMenuSelectable when there is
 * none, by calling Function, adding a ClickableObject if the object lacks one.
 */
using UnityEngine;


public class ClickMenuObject : MonoBehaviour {

	private IMenuSelectable menuObj;
	private ClickableObject click;

	void Awake() {
		menuObj = GetComponent<MainMenuSelectable>();
		if (menuObj == null) menuObj = GetComponent<PauseMenuSelectable>();

		click = GetComponent<ClickableObject>();
		if (click == null)
			click = gameObject.AddComponent<ClickableObject>();

		click.OnClick += GotClick;
	}

	void OnDestroy() {
		if (click != null)
			click.OnClick -= GotClick;
	}

	void GotClick(GameObject go) {
		menuObj.Function();
	}
}
