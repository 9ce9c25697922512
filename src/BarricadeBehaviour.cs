/*
 * Breaks the barricade by turning off every box collider and, if one is assigned, showing an
 * effect.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class BarricadeBehaviour : PropBehaviour
{
	[SerializeField]
	private BoxCollider2D[] colliders;

	[SerializeField] 
	private GameObject effect;

	public void Break()
	{
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].enabled = false;
		}

		if (effect != null)
		{
			effect.SetActive(true);
		}
	}
}
