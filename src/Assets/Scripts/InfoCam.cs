using UnityEngine;

public class InfoCam : MonoBehaviour 
{
	// Use this for initialization
	void Awake () 
	{
		// Orthographic size is half the view height, so the view is 7.5 units tall.
		GetComponent<Camera>().orthographicSize = 3.75f;
	}
}
