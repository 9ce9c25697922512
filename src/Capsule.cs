/*
 * Returns the transform's position shifted by a serialized world-space offset.
 */
using UnityEngine;

public class Capsule : MonoBehaviour
{
	[SerializeField]
	private Vector3 center;

	public Vector3 GetPosition()
	{
		return transform.position + center;
	}
}
