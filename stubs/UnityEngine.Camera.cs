// Stand-in for UnityEngine's Camera (orthographic), Canvas, Input and Ray. The host sets the camera's pixel size,
// and per frame the mouse position and which mouse buttons went down or up in that frame.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize;
		public int pixelWidth;
		public int pixelHeight;

		public static Camera main
		{
			get { return FindObjectOfType<Camera>(); }
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			var x = (position.x / pixelWidth * 2 - 1) * orthographicSize * pixelWidth / pixelHeight;
			var y = (position.y / pixelHeight * 2 - 1) * orthographicSize;
			return new Ray(transform.position + new Vector3(x, y), new Vector3(0, 0, 1));
		}
	}

	public class Canvas : Behaviour
	{
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}
	}

	public static class Input
	{
		public static Vector3 mousePosition;
		public static readonly bool[] mouseButtonsDown = new bool[3];
		public static readonly bool[] mouseButtonsUp = new bool[3];

		public static bool GetMouseButtonDown(int button)
		{
			return mouseButtonsDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return mouseButtonsUp[button];
		}
	}
}
