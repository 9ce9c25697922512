// Stand-in for UnityEngine.Application: the data paths, set by the host.
namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath = "";
		public static string streamingAssetsPath = "";
		public static bool isPlaying = true;
	}
}
