/*
 * On each click, sends the configured method name with the clicked object to _target or, when none
 * is set, to this object; DontRequireReceiver means a missing method raises no error.
 */
using UnityEngine;


public class ClickMessage : MonoBehaviour {

	[SerializeField]
	private GameObject _target;
	[SerializeField]
	private string _function;

	private ClickableObject click;

	void Awake() {
		// Unlike the menu click scripts, this one does not add a ClickableObject if none is
		// present.
		click = GetComponent<ClickableObject>();
		click.OnClick += GotClick;
	}
	void OnDestroy() {
		if (click != null)
			click.OnClick -= GotClick;
	}
	void GotClick(GameObject go) {
		if (_target != null)
			_target.SendMessage(_function, go, SendMessageOptions.DontRequireReceiver);
		else
			SendMessage(_function, go, SendMessageOptions.DontRequireReceiver);
	}
}
