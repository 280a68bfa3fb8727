/*
 * Waits one frame after the scene starts, then loads the World scene.
 */
using UnityEngine;
using System.Collections;

public class Load : MonoBehaviour
{
    public static string Path { get; set; }

    IEnumerator Start ()
    {
        yield return null;
        Application.LoadLevel("World");
    }
}
