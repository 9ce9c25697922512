/*
 * Passes collisions on one shield to the brain and stores whether that shield has now been hit.
 */
using UnityEngine;

public class BrainForceField : MonoBehaviour
{
	[SerializeField]
	private BrainBehaviour brain;

	[SerializeField]
	private ShieldPosition position;

	private bool alreadyHit;

	public void OnCollisionEnter2D(Collision2D collision)
	{
		alreadyHit = brain.OnShieldHit(collision, position, alreadyHit);
	}
}
