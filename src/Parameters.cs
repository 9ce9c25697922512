/*
 * A string-keyed bag of untyped values: the indexer writes them and GetValue casts them to the
 * type asked for.
 */
using System.Collections.Generic;

public class Parameters
{
	private readonly Dictionary<string, object> values = new Dictionary<string, object>();

	public object this[string key]
	{
		set { values[key] = value; }
	}

	public bool ContainsKey(string key)
	{
		return values.ContainsKey(key);
	}

	public T GetValue<T>(string key)
	{
		object value;
		// A missing key gives default(T), while a stored value of another type throws
		// InvalidCastException.
		return values.TryGetValue(key, out value) ? (T)value : default(T);
	}
}
