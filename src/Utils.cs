using System;
using System.Collections.Generic;
using System.Linq;

public static class Utils
{
	public static IEnumerable<Type> GetSubclassOf<T>(bool excludeAbstract, bool excludeGeneric)
	{
		return typeof(T).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(T)) && !(excludeAbstract && t.IsAbstract) && !(excludeGeneric && t.IsGenericTypeDefinition));
	}
}
