/*
 * Holds an attacker's damage type, target and attack state, and answers targeting questions. It
 * checks whether the target still exists and is active in the hierarchy, whether another transform
 * is nearer than it, and whether a point lies ahead of the facing. Without a live target, any
 * candidate counts as closer, and the horizontal distance uses only the x offset.
 */
using UnityEngine;

public enum AttackerState
{
	Idle,
	StartAiming,
	Aiming,
	Attacking,
	FinishAttack
}

public class Attacker : MonoBehaviour
{
	public DamageType DamageType;
	public bool Targeting;

	public Transform Target { get; set; }
	public AttackerState State { get; set; }

	public bool HasTarget()
	{
		return Target != null && Target.gameObject.activeInHierarchy;
	}

	public bool IsCloserThanCurrentTarget(Transform target, bool horizontal)
	{
		return !HasTarget() || Target == target || Distance(target, horizontal) < Distance(Target, horizontal);
	}

	public bool IsInFront(Transform target)
	{
		return (target.position.x - transform.position.x) * transform.right.x >= 0;
	}

	public void RemoveTarget()
	{
		Target = null;
		Targeting = false;
	}

	public float Distance(Transform target, bool horizontal)
	{
		var offset = target.position - transform.position;
		return horizontal ? System.Math.Abs(offset.x) : offset.magnitude;
	}
}
