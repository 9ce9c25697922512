/*
 * Names Unity's mouse button indices; the enum order 0, 1, 2 maps to left, right and middle.
 */
using UnityEngine;

public enum MouseButton
{
	Left,
	Right,
	Middle
}

public static class MouseHelper
{
	public static bool GetMouseButtonDown(MouseButton button)
	{
		return Input.GetMouseButtonDown((int)button);
	}

	public static bool GetMouseButtonUp(MouseButton button)
	{
		return Input.GetMouseButtonUp((int)button);
	}
}
