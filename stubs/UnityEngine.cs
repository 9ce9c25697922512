// Stand-in for UnityEngine, the Unity engine's scripting API: objects, components, the transform hierarchy,
// the lifecycle (Awake, Start, Update, OnDestroy), frames, coroutines and messages. The host runs a frame with Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a, b) || (ReferenceEquals(a, null) ? b.destroyed : ReferenceEquals(b, null) && a.destroyed);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		/// <summary>
		/// The copy keeps the source's name here, while Unity appends "(Clone)" to the name of an
		/// instantiated object.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent = null) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var copies = new Dictionary<Object, Object>();
			var copy = Copy(source, copies);
			foreach (var pair in copies.Where(p => p.Key is Component && !(p.Key is Transform)))
			{
				for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
				{
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized))
					{
						field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), copies));
					}
				}
			}
			if (parent != null)
			{
				copy.transform.SetParent(parent);
			}
			copy.SetActive(source.activeSelf);
			return (T)copies[original];
		}

		private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
		{
			var copy = new GameObject(source.name) { layer = source.layer, activeSelf = false };
			copies[source] = copy;
			copies[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			foreach (var component in source.components.Skip(1))
			{
				copies[component] = copy.Attach(component.GetType());
			}
			foreach (var child in source.transform.children)
			{
				var childCopy = Copy(child.gameObject, copies);
				childCopy.transform.SetParent(copy.transform);
				childCopy.activeSelf = child.gameObject.activeSelf;
			}
			return copy;
		}

		private static object CopyValue(object value, Dictionary<Object, Object> copies)
		{
			Object copy;
			if (value is Object && copies.TryGetValue((Object)value, out copy))
			{
				return copy;
			}
			var array = value as Array;
			if (array != null && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				var copied = (Array)array.Clone();
				for (int i = 0; i < copied.Length; i++)
				{
					copied.SetValue(CopyValue(array.GetValue(i), copies), i);
				}
				return copied;
			}
			return value;
		}

		/// <summary>
		/// Destruction happens at once in this stub, so the object reads as null straight after the
		/// call, while Unity destroys objects only after the current Update loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			var gameObject = obj as GameObject;
			if (gameObject != null)
			{
				foreach (var child in gameObject.transform.children.ToList())
				{
					Destroy(child.gameObject);
				}
				gameObject.transform.SetParent(null);
				gameObject.destroyed = true;
				GameObject.All.Remove(gameObject);
				foreach (var component in Enumerable.Reverse(gameObject.components.ToList()))
				{
					component.Remove();
				}
			}
			else
			{
				((Component)obj).Remove();
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return GameObject.All.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
		}

		internal static void Call(object target, string method, object argument = null, bool withArgument = false)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var found = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= (withArgument ? 1 : 0));
				if (found != null)
				{
					found.Invoke(target, found.GetParameters().Length == 0 ? null : new[] { argument });
					return;
				}
			}
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal readonly string scene = SceneManagement.SceneManager.ActiveScene;
		internal bool isAsset;
		public int layer;

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			activeSelf = true;
			Attach(typeof(Transform));
			All.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf { get; internal set; }

		public bool activeInHierarchy
		{
			get { return activeSelf && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only Awake and the stopping of coroutines follow here; Unity also calls OnEnable and
		/// OnDisable on the object's behaviours when its active state changes.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
			if (activeInHierarchy)
			{
				Wake();
			}
			else
			{
				foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
				{
					behaviour.StopAllCoroutines();
				}
			}
		}

		private void Wake()
		{
			foreach (var component in components.ToList())
			{
				component.Wake();
			}
			foreach (var child in transform.children.Where(c => c.gameObject.activeSelf).ToList())
			{
				child.gameObject.Wake();
			}
		}

		internal Component Attach(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.type) == null)
				{
					AddComponent(require.type);
				}
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			for (var declaring = type; declaring != typeof(Component); declaring = declaring.BaseType)
			{
				foreach (var field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var fieldType = field.FieldType;
					if (field.GetValue(component) == null && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && fieldType.IsSerializable
						&& !fieldType.IsAbstract && fieldType.GetConstructor(Type.EmptyTypes) != null)
					{
						field.SetValue(component, Activator.CreateInstance(fieldType));
					}
				}
			}
			components.Add(component);
			return component;
		}

		public Component AddComponent(Type type)
		{
			var component = Attach(type);
			if (activeInHierarchy)
			{
				component.Wake();
			}
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		/// <summary>
		/// Children on inactive objects are included here, while Unity's parameterless overload
		/// skips components on inactive objects.
		/// </summary>
		public T[] GetComponentsInChildren<T>()
		{
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		public void SendMessage(string methodName)
		{
			Send(methodName, null, false);
		}

		public void SendMessage(string methodName, object value)
		{
			Send(methodName, value, true);
		}

		public void BroadcastMessage(string methodName)
		{
			Broadcast(methodName, null, false);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			Broadcast(methodName, value, true);
		}

		/// <summary>
		/// A message with no matching method is silently dropped here, while Unity's default
		/// SendMessage logs an error when nothing receives it.
		/// </summary>
		private void Send(string methodName, object value, bool withArgument)
		{
			if (activeInHierarchy)
			{
				foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
				{
					Call(behaviour, methodName, value, withArgument);
				}
			}
		}

		private void Broadcast(string methodName, object value, bool withArgument)
		{
			Send(methodName, value, withArgument);
			foreach (var child in transform.children.ToList())
			{
				child.gameObject.Broadcast(methodName, value, withArgument);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		internal bool awake;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		internal void Wake()
		{
			if (!awake && gameObject.activeInHierarchy)
			{
				awake = true;
				Call(this, "Awake");
			}
		}

		internal void Remove()
		{
			destroyed = true;
			gameObject.components.Remove(this);
			if (awake)
			{
				Call(this, "OnDestroy");
			}
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public void SendMessage(string methodName, object value)
		{
			gameObject.SendMessage(methodName, value);
		}

		public void BroadcastMessage(string methodName)
		{
			gameObject.BroadcastMessage(methodName);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get; private set; }

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// The local position stays unchanged when the parent changes, so the world position can
		/// move; Unity's one-argument SetParent keeps the world position instead.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			if (parent != null)
			{
				parent.children.Remove(this);
			}
			parent = newParent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
		}

		/// <summary>
		/// World position is only the sum of the ancestors' local positions in this stub, ignoring
		/// parent rotation and scale, which Unity applies.
		/// </summary>
		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so setting it calls neither OnEnable nor OnDisable, unlike Unity's
		/// enabled property.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		private readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			foreach (var coroutine in coroutines)
			{
				coroutine.done = true;
			}
			coroutines.Clear();
		}

		internal void RunFrame()
		{
			if (!started)
			{
				started = true;
				Call(this, "Start");
			}
			if (enabled && gameObject != null && gameObject.activeInHierarchy)
			{
				Call(this, "Update");
			}
		}

		internal void StepCoroutines()
		{
			foreach (var coroutine in coroutines.ToList())
			{
				coroutine.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public sealed class Coroutine
	{
		private readonly IEnumerator routine;
		private object waiting;
		private float resumeAt = float.MinValue;
		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			this.routine = routine;
		}

		internal void Step()
		{
			var nested = waiting as Coroutine;
			if (done || (nested != null && !nested.done) || Time.time < resumeAt)
			{
				return;
			}
			if (!routine.MoveNext())
			{
				done = true;
				return;
			}
			waiting = routine.Current;
			var wait = waiting as WaitForSeconds;
			resumeAt = wait != null ? Time.time + wait.seconds : float.MinValue;
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
	}

	public static class Engine
	{
		private static double elapsed;

		public static void Clear()
		{
			foreach (var root in GameObject.All.Where(o => o.transform.parent == null).ToList())
			{
				Object.Destroy(root);
			}
		}

		public static GameObject Prefab(string name)
		{
			var prefab = new GameObject(name) { isAsset = true };
			GameObject.All.Remove(prefab);
			return prefab;
		}

		public static void Frame(float deltaTime = 0.1f)
		{
			Time.deltaTime = deltaTime;
			elapsed += deltaTime;
			Time.time = (float)elapsed;
			var behaviours = GameObject.All.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awake).ToList();
			foreach (var behaviour in behaviours)
			{
				behaviour.RunFrame();
			}
			foreach (var behaviour in behaviours.Where(b => b.gameObject != null && b.gameObject.activeInHierarchy))
			{
				behaviour.StepCoroutines();
			}
		}

		public static void Frames(float seconds, float deltaTime = 0.1f)
		{
			for (float end = Time.time + seconds; Time.time < end;)
			{
				Frame(deltaTime);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class Header : Attribute
	{
		public readonly string header;

		public Header(string header)
		{
			this.header = header;
		}
	}

	public class ScriptableObject : Object
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static string ActiveScene = "";

		/// <summary>
		/// Root objects of the scene are destroyed at once and nothing is returned, while Unity
		/// unloads over later frames and returns an AsyncOperation.
		/// </summary>
		public static void UnloadSceneAsync(string sceneName)
		{
			foreach (var root in GameObject.All.Where(o => o.scene == sceneName && o.transform.parent == null).ToList())
			{
				Object.Destroy(root);
			}
		}
	}
}
