/*
 * Wraps a serialized layer index and returns it unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public class Layer
{
	[SerializeField]
	private int layer;

	public int ToLayer()
	{
		return layer;
	}
}
