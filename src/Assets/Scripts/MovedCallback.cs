/*
 * A delegate that receives a movement as a 2D vector.
 */
using UnityEngine;

public delegate void MovedCallback(Vector2 movement);
