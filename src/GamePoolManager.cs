/*
 * Pools prefab copies. Spawn reuses a despawned copy of the same prefab or instantiates a new one
 * and records which prefab it came from; Despawn deactivates a copy, reparents it and returns it
 * to the free list. Both can broadcast OnSpawned and OnDespawned so components on the copy can
 * reset themselves.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamePoolManager : MonoBehaviour
{
	private readonly Dictionary<Transform, Transform> prefabOfInstance = new Dictionary<Transform, Transform>();
	private readonly List<Transform> despawned = new List<Transform>();

	public Transform Spawn(Transform prefab, Transform parent, Vector3 localPosition, Quaternion localRotation = default(Quaternion), bool activate = true, bool broadcast = true)
	{
		// Linear search; the first free copy made from this prefab is reused.
		var instance = despawned.Find(i => prefabOfInstance[i] == prefab);
		if (instance != null)
		{
			despawned.Remove(instance);
		}
		else
		{
			instance = Instantiate(prefab);
			prefabOfInstance[instance] = prefab;
		}

		instance.SetParent(parent);
		instance.localPosition = localPosition;
		// Passing the default rotation means the prefab's own local rotation is used.
		instance.localRotation = localRotation.Equals(default(Quaternion)) ? prefab.localRotation : localRotation;
		instance.gameObject.SetActive(activate);
		if (broadcast)
		{
			instance.BroadcastMessage("OnSpawned");
		}

		return instance;
	}

	public void Despawn(Transform instance, Transform parent = null, bool broadcast = true)
	{
		if (broadcast)
		{
			// Health listens for this message to restore its starting value.
			instance.BroadcastMessage("OnDespawned");
		}
		foreach (var child in instance.gameObject.GetComponentsInChildren<Transform>())
		{
			// Pooled copies nested inside are despawned too, without a second broadcast, and moved
			// under the manager; copies already free are skipped.
			if (child != instance && prefabOfInstance.ContainsKey(child) && !despawned.Contains(child))
			{
				Despawn(child, null, false);
			}
		}

		instance.gameObject.SetActive(false);
		// With no parent given, free copies are parked under the manager.
		instance.SetParent(parent ?? transform);
		despawned.Add(instance);
	}
}
