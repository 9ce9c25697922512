/*
 * Tells whether an index lies within a list, from 0 up to Count - 1.
 */
using System.Collections.Generic;

public static class ArrayExtensions
{
	public static bool IsIndexValid<T>(this IList<T> list, int index)
	{
		return index >= 0 && index < list.Count;
	}
}
