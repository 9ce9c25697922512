/*
 * Shows, hides and places the game object this component sits on.
 */
using UnityEngine;

public class CameraIcon : MonoBehaviour
{
	public void ShowCameraIcon(bool show)
	{
		gameObject.SetActive(show);
	}

	public void MoveCameraIcon(Vector3 position)
	{
		transform.position = position;
	}
}
