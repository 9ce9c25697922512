// Stand-in for UnityEngine's Animator, Random and the Range inspector attribute.
namespace UnityEngine
{
	public class Animator : Behaviour
	{
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class RangeAttribute : System.Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}
}
