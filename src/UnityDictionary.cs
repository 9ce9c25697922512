/*
 * A dictionary that Unity can serialize as parallel key and value arrays. The lookup table is
 * built on first access, after the subclass's OnDeserialize hook, which may set a comparer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class UnityDictionary<TKey, TValue>
{
	[SerializeField]
	private TKey[] keys = new TKey[0];

	[SerializeField]
	private TValue[] values = new TValue[0];

	private IEqualityComparer<TKey> comparer;

	private Dictionary<TKey, TValue> dictionary;

	public TValue this[TKey key]
	{
		get { return Dictionary[key]; }
	}

	public IEnumerable<TValue> Values
	{
		get { return Dictionary.Values; }
	}

	private Dictionary<TKey, TValue> Dictionary
	{
		get
		{
			if (dictionary == null)
			{
				// The hook runs before construction so that a comparer it sets is used; a null
				// comparer means the default one.
				OnDeserialize();
				dictionary = new Dictionary<TKey, TValue>(comparer);
				for (int i = 0; i < keys.Length; i++)
				{
					// Add throws on a duplicate key, and indexing throws when values is shorter
					// than keys.
					dictionary.Add(keys[i], values[i]);
				}
			}

			return dictionary;
		}
	}

	protected void SetComparer(IEqualityComparer<TKey> comparer)
	{
		this.comparer = comparer;
	}

	protected abstract void OnDeserialize();
}
