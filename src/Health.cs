/*
 * Tracks hit points that never fall below zero and tells the object through SendMessage, with
 * OnDamage and then OnDie. Damage respects invincibility and the optional ValidateDamage veto,
 * while Kill skips the veto and can skip invincibility. Awake stores the start value and
 * OnDespawned restores it for pooled reuse.
 */
using System;
using UnityEngine;

public class Health : MonoBehaviour
{
	[SerializeField]
	private float health = 1;

	private float startHealth;
	private bool invincible;

	/// <summary>
	/// Optional veto; returning false discards the hit before anything changes.
	/// </summary>
	public Func<Parameters, bool> ValidateDamage;

	public float Value
	{
		get { return health; }
	}

	private void Awake()
	{
		startHealth = health;
	}

	private void OnDespawned()
	{
		health = startHealth;
	}

	public void SetInvincible(bool value)
	{
		invincible = value;
	}

	public void Damage(float amount, Transform attacker, DamageType damageType, string id = null)
	{
		var parameters = CreateParameters(attacker, damageType, id);
		// A dead object takes no more damage, so OnDie is sent once per life; e.g. 1 health hit
		// for 3 ends at 0 and sends OnDamage then OnDie.
		if (health <= 0 || invincible || (ValidateDamage != null && !ValidateDamage(parameters)))
		{
			return;
		}

		health = Math.Max(0, health - amount);
		SendMessage("OnDamage", parameters);
		if (health <= 0)
		{
			SendMessage("OnDie", parameters);
		}
	}

	public void Kill(Transform attacker, DamageType damageType, bool ignoreInvincible = false, Parameters parameters = null)
	{
		// Kill ignores ValidateDamage, and ignoreInvincible also bypasses invincibility.
		if (health <= 0 || (invincible && !ignoreInvincible))
		{
			return;
		}

		health = 0;
		// Given parameters pass through as they are; otherwise they are built as Damage builds
		// them, without an id.
		SendMessage("OnDie", parameters ?? CreateParameters(attacker, damageType, null));
	}

	private static Parameters CreateParameters(Transform attacker, DamageType damageType, string id)
	{
		var parameters = new Parameters();
		parameters["DamageType"] = damageType;
		parameters["Attacker"] = attacker;
		if (id != null)
		{
			parameters["Id"] = id;
		}

		return parameters;
	}
}
