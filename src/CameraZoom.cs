/*
 * Sets the main camera's orthographic size, optionally clamped to the current level's zoom limits.
 */
using UnityEngine;

public class CameraZoom : MonoBehaviour
{
	public void SetZoom(float zoom, bool clampToLevel)
	{
		var settings = LevelSettings.Instance;
		Camera.main.orthographicSize = clampToLevel ? Mathf.Clamp(zoom, settings.MinZoom, settings.MaxZoom) : zoom;
	}
}
