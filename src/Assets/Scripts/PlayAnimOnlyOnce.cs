/*
 * Stops the Animation playing automatically again after this object is disabled and re-enabled.
 */
using Core;
using UnityEngine;

public class PlayAnimOnlyOnce : MonoBehaviour
{
	void OnDisable ()
	{
		if(GetComponent<Animation>() != null)
		   GetComponent<Animation>().playAutomatically = false;
	}
}
