using UnityEngine;

public class InfoCam : MonoBehaviour 
{
	// Use this for initialization
	void Awake () 
	{
		float screenRatio = (float)Screen.width / (float)Screen.height;
		GetComponent<Camera>().orthographicSize = 3.75f;
	}
}
