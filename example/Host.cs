/*
 * Builds and drives objects by reflection, doing what the scene loader and inspector would.
 * Inactive makes objects that stay off until their fields are filled; Add, Set and Get reach
 * fields by name on a type or any of its base types; Widgets supplies UI fields that are still
 * empty. Begin clears the engine between scenes, and Print indents each line under the scene's
 * header.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: what Unity's scene loader and player do for a scene.
public static class Host
{
	public static void Begin(string scene)
	{
		Engine.Clear();
		SceneManager.ActiveScene = scene;
		Console.WriteLine("== " + scene);
	}

	public static GameObject Inactive(string name, Transform parent = null)
	{
		var gameObject = new GameObject(name);
		// Deactivated before parenting, so no component added later starts until the caller
		// activates the object.
		gameObject.SetActive(false);
		gameObject.transform.SetParent(parent);
		return gameObject;
	}

	public static T Add<T>(GameObject gameObject, params object[] fields) where T : Component
	{
		var component = gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
		// Fields come as name, value pairs; an odd count fails on the missing value.
		for (int i = 0; i < fields.Length; i += 2)
		{
			Set(component, (string)fields[i], fields[i + 1]);
		}
		return component;
	}

	// Fills the component's serialized widget fields (UI, UIWidgets, GameObject, Transform) that are still empty with fresh ones.
	public static void Widgets(Component component)
	{
		// Climbs the base types up to MonoBehaviour, and DeclaredOnly makes each level's fields
		// visited once; the component must derive from MonoBehaviour.
		for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				var fieldType = field.FieldType;
				if (field.GetValue(component) == null && (fieldType == typeof(GameObject) || fieldType == typeof(Transform)
					|| (typeof(Component).IsAssignableFrom(fieldType) && (fieldType.Namespace == "UnityEngine.UI" || fieldType.Namespace == "UIWidgets"))))
				{
					var widget = Inactive(field.Name, component.transform);
					// A GameObject field gets the child itself; any other type gets that child's
					// component, reused if present.
					field.SetValue(component, fieldType == typeof(GameObject) ? widget : (object)(widget.GetComponent(fieldType) ?? widget.AddComponent(fieldType)));
					widget.SetActive(true);
				}
			}
		}
	}

	public static void Set(object target, string name, object value)
	{
		Field(target.GetType(), name).SetValue(target, value);
	}

	public static T Get<T>(object target, string name)
	{
		return (T)Field(target.GetType(), name).GetValue(target);
	}

	private static FieldInfo Field(Type type, string name)
	{
		// GetField does not return a base type's private fields, hence the recursion; a name found
		// on no type in the chain ends in a NullReferenceException.
		return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);
	}

	public static void Print(string format, params object[] args)
	{
		Console.WriteLine("  " + string.Format(format, args));
	}
}
