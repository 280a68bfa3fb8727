/*
 * Plays a quick scale bounce on the target each time the sibling ClickableObject reports a click.
 * The component keeps itself disabled except while a bounce runs, so Update does work only then.
 */
using UnityEngine;
using Core;


public class ClickBounceObject : MonoBehaviour {

	[SerializeField]
	private Transform _target;

	[SerializeField]
	private float _targetScale = 1.35f;
	[SerializeField]
	private float _bounceTime = 0.15f;

	private ClickableObject click;

	private float timer;
	private Vector3 startScale = Vector3.one;

	void Start() {
		click = GetComponent<ClickableObject>();
		click.OnClick += GotClick;

		if (_target == null)
			_target = transform;

		// startScale is captured after the target is resolved, so the target's scale at Start is
		// its rest scale.
		enabled = false;

		startScale = _target.localScale;
	}

	void OnDestroy() {
		if (click != null)
			click.OnClick -= GotClick;
	}

	/// <summary>
	/// A click mid-bounce restarts from zero.
	/// </summary>
	void GotClick(GameObject go) {

		enabled = true;
		timer = 0;
	}

	void Update() {
		timer += Time.deltaTime;
		// Time.deltaTime is 0 while paused, so Constants.Elapsed keeps the bounce playing.
		if (Time.timeScale == 0)
			timer += Constants.Elapsed;
		
		float p = Mathf.Clamp01(timer / _bounceTime);
		// A parabola that is 0 at start and end and 1 at the midpoint: at half time the scale is
		// 1.35x, at a quarter 0.75 of the way there.
		p = p * (1-p) * 4;

		_target.localScale = startScale * Mathf.Lerp(1, _targetScale, p);

		if (timer >= _bounceTime)
			enabled = false;
	}
}
