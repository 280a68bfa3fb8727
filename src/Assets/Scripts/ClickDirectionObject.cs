/*
 * Acts as an on-screen directional pad: a mouse drag over _zeroCol is turned into a direction sent
 * to the player, and to the ItansShoppe's Ittle when IsInItan is set. The direction is resent
 * every LateUpdate while held. Start binds the handler to Input's Manager with the layer and
 * priority and OnDestroy unbinds it. The object also moves and scales between its own transform
 * and one derived from _alternateParent, driven by the profile's DPadScale.
 */
using UnityEngine;

using Input;


public class ClickDirectionObject : MonoBehaviour
{
	[SerializeField]
	Layer _layer = Layer.MainMenu;
	[SerializeField]
	int _prio;
    [SerializeField]
    Camera _hudCamera;
    [SerializeField]
    Collider _zeroCol;
	[SerializeField]
	Transform _alternateParent;
	[SerializeField]
	float _parentMu;


	static bool IsOverCollider(Collider col, Ray ray)
	{
		RaycastHit hit;
		if (col.Raycast(ray, out hit, 10000))
			return true;
		return false;
	}
	/// <summary>
	/// On a miss hitPoint falls back to the ray origin.
	/// </summary>
	static bool IsOverCollider(Collider col, Ray ray, out Vector3 hitPoint)
	{
		RaycastHit hit;
		if (col.Raycast(ray, out hit, 10000))
		{
			hitPoint = hit.point;
			return true;
		}
		hitPoint = ray.origin;
		return false;
	}

	bool hasMouse;
	Vector2 lastDir;

	/// <summary>
	/// Only Drag and Cancel compute a direction; any other mode ends the press. Returns true when a
	/// direction was sent or a drag is over the pad.
	/// </summary>
	bool GotMouseInput(MouseMode mode, Vector2 point)
	{
		if (mode == MouseMode.Drag || mode == MouseMode.Cancel)
		{
			Ray ray = _hudCamera.ScreenPointToRay(point);
			Vector2 dir = Vector2.zero;
			Vector3 collisionPoint;
			if (IsOverCollider(_zeroCol, ray, out collisionPoint))
			{
				var size = _zeroCol.bounds.size;
				var center = _zeroCol.bounds.center;
				var offset = collisionPoint - center;
				// Offsets are normalized by the collider's size, with y flipped.
				var offsetx = offset.x / size.x;
				var offsety = -offset.y / size.y;


				// The 0.75 ratio sets both axes when neither dominates enough, giving diagonals:
				// offsets 0.3 and 0.25 pass both tests, but 0.4 and 0.2 give horizontal only.
				if (Mathf.Abs(offsetx) > Mathf.Abs(offsety) * 0.75f) // left or right
					dir.x = Mathf.Sign(offsetx);
				if (Mathf.Abs(offsety) > Mathf.Abs(offsetx) * 0.75f) // up or down
					dir.y = Mathf.Sign(offsety);
			}

			if (dir.sqrMagnitude > 0.001f)
			{
				SendMove(dir);
				lastDir = dir;
				hasMouse = true;
				return true;
			}
			else if (mode == MouseMode.Drag && IsOverCollider(_zeroCol, ray))
				return true;
			else
				hasMouse = false;
		}
		else
		{
			// Ending the press only clears hasMouse; no explicit zero move is sent.
			SendStop();
		}
		return false;
	}

	
	Vector3 startPosition, endPosition;
	Vector3 startScale, endScale;
	
	void SendMove(Vector2 dir) {
		Services.Player.SendMoveInput(dir);

		if (Services.World.ItansShoppe != null && Services.World.ItansShoppe.IsInItan) {
			var shoppe = Services.World.ItansShoppe as ItansShoppe;
			if(shoppe != null)
				shoppe.Ittle.SetMoveDirection(dir);
		}
	}
	void SendStop() {
		hasMouse = false;
	}

	/// <summary>
	/// The end transform applies the alternate parent's scale and position to this local transform
	/// as if reparented; without one, start equals end and interpolation has no effect.
	/// </summary>
	void Start()
	{
		if (_alternateParent != null) {
			startPosition = transform.localPosition;
			startScale = transform.localScale;

			var parentScale = _alternateParent.transform.localScale;

			endPosition = startPosition;
			endPosition.x *= parentScale.x;
			endPosition.y *= parentScale.y;
			endPosition += _alternateParent.transform.localPosition;

			endScale = startScale;
			endScale.x *= parentScale.x;
			endScale.y *= parentScale.y;
		}
		else {
			startPosition = endPosition = transform.localPosition;
			startScale = endScale = transform.localScale;
		}

		// Screens 650 pixels tall or less start at full interpolation.
		if (Screen.height <= 650) {
			ParentInterpolation = 1f;
		}
		
		Manager.BindMouse(GotMouseInput, _layer, _prio);
	}
	void OnDestroy()
	{
		if (Manager.IsValid)
			Manager.UnbindMouse(GotMouseInput);
	}

	/// <summary>
	/// The value is scaled by 1.5, so 2/3 reaches the end transform and 1 overshoots halfway past
	/// it.
	/// </summary>
	public float ParentInterpolation {
		get {
			return _parentMu;
		}
		set {
			_parentMu = value;
			var mu = _parentMu * 1.5f;
			transform.localPosition = startPosition + (endPosition - startPosition) * mu;
			transform.localScale = startScale + (endScale - startScale) * mu;
		}
	}
	
	void LateUpdate() {
        if(Services.Instance != null && Services.ProfileManager != null)
		{
			var mu = Services.ProfileManager.GlobalProfile.DPadScale;
			// A negative profile scale is ignored, and the setter runs only on change.
			if (mu >= 0 && mu != ParentInterpolation)
				ParentInterpolation = mu;
		}
		if (hasMouse)
		{
			// Switching to another input layer releases the held direction.
			if (Manager.CurrentLayer != _layer)
			{
				SendStop();
			}
			else
			{
				SendMove(lastDir);
			}
		}
	}
}
