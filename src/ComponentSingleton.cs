/*
 * Caches one component per type T, finding an existing one or creating a named object.
 */
using UnityEngine;

public static class ComponentSingleton<T> where T : Component
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Object.FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
			}

			return instance;
		}
	}
}
