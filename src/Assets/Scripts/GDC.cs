/*
 * Waits one frame after starting, then loads the World scene.
 */
using UnityEngine;
using System.Collections;

public class GDC : MonoBehaviour {
  public IEnumerator Start ()
  {
    yield return null;
    Application.LoadLevel ("World");
  }
}
