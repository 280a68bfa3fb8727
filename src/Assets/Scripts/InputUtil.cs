/*
 * Always returns the left and right arrow keys as LeftKey and RightKey.
 */
using UnityEngine;

public static class InputUtil
{
	public static KeyCode LeftKey { get { return KeyCode.LeftArrow; } }
	public static KeyCode RightKey { get { return KeyCode.RightArrow; } }
}
