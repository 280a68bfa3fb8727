using UnityEngine;

class Restart : MonoBehaviour {
    private void Start() {
        // Tagged objects are destroyed first so they don't linger beside those the Start scene
        // loads.
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Startup"))
            Destroy(go.gameObject);

        Application.LoadLevel("Start");
    }
}
