/*
 * An empty component; RequireComponent makes Unity add a Camera to any object it is placed on.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PlayerCamera : MonoBehaviour
{
}
