/*
 * Helpers that stop a 2D body, look up components through an out parameter while returning whether
 * one was found, and destroy a transform's children.
 */
using UnityEngine;

public static class Extensions
{
	public static void ResetVelocity(this Rigidbody2D body)
	{
		body.velocity = Vector2.zero;
		body.angularVelocity = 0;
	}

	public static bool GetComponent<T>(this GameObject gameObject, out T component)
	{
		component = gameObject.GetComponent<T>();
		return component != null;
	}

	public static bool GetComponentInChildren<T>(this Component self, out T component)
	{
		component = self.GetComponentInChildren<T>();
		return component != null;
	}

	public static void DestroyChildren(this Transform transform)
	{
		foreach (Transform child in transform)
		{
			// Object.Destroy takes effect at the end of the frame, so destroying while iterating
			// the children skips none.
			Object.Destroy(child.gameObject);
		}
	}
}
