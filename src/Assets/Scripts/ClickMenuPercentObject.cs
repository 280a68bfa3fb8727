/*
 * Converts a click's x position across this object's collider into a fraction and passes it to the
 * menu selectable's SetPercent.
 */
using UnityEngine;


public class ClickMenuPercentObject : MonoBehaviour
{
	IMenuSelectable menuObj;
	ClickableObject click;
	Collider realCollider;

	void Awake() {
		menuObj = GetComponent<MainMenuSelectable>();
		if (menuObj == null) menuObj = GetComponent<PauseMenuSelectable>();

		click = GetComponent<ClickableObject>();
		if (click == null)
			click = gameObject.AddComponent<ClickableObject>();

		realCollider = GetComponent<Collider>();

		click.OnPosClick += GotPosClick;
	}

	void OnDestroy() {
		if (click != null)
			click.OnPosClick -= GotPosClick;
	}

	void GotPosClick(Vector3 point, GameObject go) {
		var size = realCollider.bounds.size;
		var center = realCollider.bounds.center;
		var offset = point.x - center.x;
		// With centre x 2 and width 4, a click at x 3 gives 0.25 plus 0.5 = 0.75; the edges map to
		// 0 and 1, and the value is not clamped.
		var percent = offset / size.x;
		percent += 0.5f;
		menuObj.SetPercent(percent);
	}
}
