/*
 * Keeps a Tag bit mask on a GameObject and answers any/all queries on it. The GameObject
 * extensions treat a missing Tags component as having no tags.
 */
using System;
using UnityEngine;

[Flags]
public enum Tag
{
	/// <summary>
	/// Each value is its own power of two, so tags combine with | into one mask.
	/// </summary>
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

	public bool HasAll(Tag all)
	{
		// With an empty mask, HasAll is true and HasAny is false.
		return (tags & all) == all;
	}

	public void AddTags(Tag added)
	{
		tags |= added;
	}

	public void RemoveTags(Tag removed)
	{
		tags &= ~removed;
	}
}

public static class TagExtensions
{
	public static bool HasAnyTags(this GameObject gameObject, Tag any)
	{
		var tags = gameObject.GetComponent<Tags>();
		return tags != null && tags.HasAny(any);
	}

	public static bool HasAllTags(this GameObject gameObject, Tag all)
	{
		var tags = gameObject.GetComponent<Tags>();
		return tags != null && tags.HasAll(all);
	}

	public static Tags GetTags(this GameObject gameObject)
	{
		return gameObject.GetComponent<Tags>();
	}
}
