/*
 * Records a brain enemy's animation states and every sprite it hits. ChargeAttack and Fire build
 * state names from the attack type set beforehand. Fire runs a coroutine that waits chargeDuration
 * seconds, then stores the speed and plays the fire state. Die stops all coroutines, so a fire
 * that is still pending never follows death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BrainAnimationController : AnimationController
{
	[SerializeField]
	private SpriteIdentifier sprites;

	[SerializeField]
	private GameObject[] forceFields;

	[SerializeField]
	private Transform forceFieldImpact;

	public readonly List<string> Hits = new List<string>();

	public float SpeedMutliplier { get; set; }

	public BrainAttackType AttackType { get; private set; }

	public float Speed { get; private set; }

	public void SetAttackType(BrainAttackType attackType)
	{
		AttackType = attackType;
	}

	public void ChargeAttack()
	{
		Play("Charge" + AttackType);
	}

	public void Fire(float chargeDuration, float speed)
	{
		StartCoroutine(FireAfter(chargeDuration, speed));
	}

	private IEnumerator FireAfter(float chargeDuration, float speed)
	{
		yield return new WaitForSeconds(chargeDuration);
		Speed = speed;
		Play("Fire" + AttackType);
	}

	/// <summary>
	/// Stun is an iterator, so nothing happens, not even the Stun state, until the caller runs it,
	/// for example with StartCoroutine.
	/// </summary>
	public IEnumerator Stun(float duration)
	{
		Play("Stun");
		yield return new WaitForSeconds(duration);
	}

	public void HitForceFieldImpact(Vector2 point)
	{
		forceFieldImpact.position = point;
		forceFieldImpact.gameObject.SetActive(true);
	}

	public void DisableForceField()
	{
		foreach (var forceField in forceFields)
		{
			forceField.SetActive(false);
		}
	}

	public void HitSprite(string id, bool damaged = true)
	{
		Hit(sprites[id], damaged);
	}

	public void HitAllSprites()
	{
		foreach (var sprite in sprites.Values)
		{
			Hit(sprite, true);
		}
	}

	private void Hit(tk2dBaseSprite sprite, bool damaged)
	{
		// Each hit adds the sprite object's name followed by ' damaged', or by ' flashed' when
		// damaged is false.
		Hits.Add(sprite.gameObject.name + (damaged ? " damaged" : " flashed"));
	}

	public void Die()
	{
		StopAllCoroutines();
		Play("Die");
	}
}
