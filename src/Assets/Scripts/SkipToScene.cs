using UnityEngine;

public class SkipToScene : MonoBehaviour {
	[SerializeField] private GameObject[] objectsToDestroy;
	[SerializeField] private string[] namedObjectsToDestroy;
	[SerializeField] private string sceneName = "Intro05";

	void Update () {
		// Any of these presses ends the scene. Null entries and names that GameObject.Find does
		// not find are skipped before the load.
		if (UnityEngine.Input.GetButtonDown("Attack") || UnityEngine.Input.GetButtonDown("MenuAccept") || UnityEngine.Input.GetMouseButtonDown(0)) {
			if (objectsToDestroy != null) {
				foreach (GameObject go in objectsToDestroy)
					if (go != null)
						Destroy(go);
			}
			if (namedObjectsToDestroy != null) {
				foreach (string s in namedObjectsToDestroy) {
					GameObject go = GameObject.Find(s);

					if (go != null)
						Destroy(go);
				}
			}
			Application.LoadLevel(sceneName);
		}
	}
}
