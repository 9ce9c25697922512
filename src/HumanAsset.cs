/*
 * Asset types that create objects from a prefab, either pooled through GamePoolManager or freshly
 * instantiated; HumanAsset adds vision and aiming settings, named attachments and explosion
 * assets.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectAsset : ScriptableObject
{
	[SerializeField]
	private GameObject prefab;

	public GameObject CreateGameObject(Transform parent, Vector3 position, bool active, bool pooled)
	{
		// The pool places the copy at local zero under the parent; the world position is set just
		// after, for either path.
		var instance = pooled ? ComponentSingleton<GamePoolManager>.Instance.Spawn(prefab.transform, parent, Vector3.zero, default(Quaternion), active) : Object.Instantiate(prefab.transform, parent);
		instance.position = position;
		// Applied for both paths, since a fresh instance otherwise keeps the prefab's own active
		// state.
		instance.gameObject.SetActive(active);
		return instance.gameObject;
	}
}

public class HumanAsset : GameObjectAsset
{
	public int RayCount = 5;
	public float FieldOfView = 60f;
	public float Distance = 5f;
	public int AimRayCount = 3;
	public float AimFieldOfView = 20f;
	public float AimDistance = 8f;
	public Utils.Range VisionAngleRange;
	public bool OverrideOnAim;
	public bool VisionFollowTarget;
	public Dictionary<string, GameObject> Attachments = new Dictionary<string, GameObject>();
	public GameObjectAsset[] ExplosionAssets;
}

public enum HumanAttitude
{
	Combative,
	Neutral,
	Fearfull
}
