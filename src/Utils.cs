using System;

public static class Utils
{
	[Serializable]
	public struct Range
	{
		public float MinValue;
		public float MaxValue;

		public float GetRandom(int seed)
		{
			return MinValue + (float)new Random(seed).NextDouble() * (MaxValue - MinValue);
		}
	}
}
