/*
 * Keeps a reference to a GameObjectAsset on a scene object, with no behaviour.
 */
using UnityEngine;

public class AssetInstance : MonoBehaviour
{
	public GameObjectAsset Asset;
}
