/*
 * Lists the subclasses of T found in T's own assembly, and defines a float range that yields a
 * seeded random value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Utils
{
	public static IEnumerable<Type> GetSubclassOf<T>(bool excludeAbstract, bool excludeGeneric)
	{
		return typeof(T).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(T)) && !(excludeAbstract && t.IsAbstract) && !(excludeGeneric && t.IsGenericTypeDefinition));
	}

	[Serializable]
	public struct Range
	{
		public float MinValue;
		public float MaxValue;

		public float GetRandom(int seed)
		{
			// The same seed always gives the same value: MinValue 2, MaxValue 6 and NextDouble
			// 0.25 give 3.
			return MinValue + (float)new Random(seed).NextDouble() * (MaxValue - MinValue);
		}
	}
}
