using System;
using UnityEngine;

[Flags]
public enum Tag
{
	Zombie = 1,
	Vip = 2,
	Interactable = 4,
	NoForce = 8,
	NoDanger = 16,
	Sneaky = 32
}

public class Tags : MonoBehaviour
{
	[SerializeField]
	private Tag tags;

	public bool HasAny(Tag any)
	{
		return (tags & any) != 0;
	}
}

public static class TagExtensions
{
	public static bool HasAnyTags(this GameObject gameObject, Tag any)
	{
		var tags = gameObject.GetComponent<Tags>();
		return tags != null && tags.HasAny(any);
	}
}
