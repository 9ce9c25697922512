/*
 * Drives a boss brain through three phases. Each frame it picks an attack from per-type counts
 * that signal receivers raise and lower. Attacks are charged and fired through the animation
 * controller, with timings scaled by the phase speed. A cannon hit on a shield, reported by
 * OnShieldHit, stuns the brain, forces a circular attack and moves it to the next phase. An eye
 * hit during an attack also stuns it. StopAttack then returns the brain to idle or, after a shield
 * hit, fires the matching cannon attack.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

[SerializeInEditor("Boss Brain", true, true)] 
public sealed class BrainBehaviour : BaseComponent 
{
	[SerializeField] 
	private bool killOnCollide = true;

	[SerializeField] 
	private DamageType damageType = DamageType.Plasma;

	[SerializeField] 
	private BrainAnimationController animation;

	[SerializeField] 
	private Health health;
	
	[SerializeField]
	private BrainColliderIdentifier hitBrainColliders;
	
	[SerializeField] 
	private PhysicsMaterial2D physicMaterial;
	
	[SerializeField] 
	private BrainPhaseTimings phaseSpeed;
	
	[SerializeField] 
	private BrainAttackTimings chargeDurations;
	
	[SerializeField] 
	private BrainAttackTimings attackCooldowns;
	
	[SerializeField] 
	private BrainAttackTimings attackSpeed;
	
	[SerializeField] 
	private float inactiveDuration;
	
	[SerializeField] 
	private float cutsceneInactiveDuration;
	
	[SerializeField] 
	private Timer checkAttack;
	
	
	[SerializeField] 
	private Layer cannonLayer;
	
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnInactivate;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnActivate;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnEndPhase1;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnEndPhase2;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnAttackLeftCannon;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnAttackRightCannon;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnLeftShieldHit;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnRightShieldHit;
	
	[HideInInspector] 
	[SerializeInEditor] 
	public Framework.Events.SignalSender OnDeath;

	
	/// <summary>
	/// Shared one-slot buffer, because OnShieldHit only needs the first contact point.
	/// </summary>
	private static readonly ContactPoint2D[] Contacts = new ContactPoint2D[1];
	
	/// <summary>
	/// Per attack type, a count raised and lowered by the signal receivers. A nonzero count makes
	/// that attack eligible in ShouldAttack.
	/// </summary>
	private Dictionary<BrainAttackType, int> attackTypeCount = new Dictionary<BrainAttackType, int>(5);
	
	/// <summary>
	/// The first shield hit moves to Phase2; the second moves to Phase3 and also disables the force
	/// field.
	/// </summary>
	private int forceFieldHitCount;
	
	private Timer lastAttackCooldown;
	
	/// <summary>
	/// -1 means no shield hit is pending; StopAttack checks the sign to choose between going idle
	/// and a cannon attack.
	/// </summary>
	private ShieldPosition lastShieldHit = (ShieldPosition)(-1);
	
	private BrainAttackType lastAttackType;
	
	private BrainState state;
	
	private BrainPhase phase;
	
	/// <summary>
	/// Set while a shield hit is being handled, so further cannon hits are ignored. It is cleared
	/// by Stun, or by StopAttack after a cannon attack.
	/// </summary>
	private bool preventShieldHit;
	
	/// <summary>
	/// Cached wait that matches the 1.75 second stun played in HitShield.
	/// </summary>
	private readonly WaitForSeconds waitFewSeconds = new WaitForSeconds(1.75f);

	/// <summary>
	/// Phase speed divides charge and cooldown times: a 2 s charge at phase speed 1.25 becomes 1.6
	/// s.
	/// </summary>
	private float GetChargeDuration(BrainAttackType brainAttackType)
	{
		return chargeDurations[brainAttackType] / phaseSpeed[phase];
	}

	private float GetAttackCooldown(BrainAttackType brainAttackType)
	{
		return attackCooldowns[brainAttackType] / phaseSpeed[phase];
	}

	/// <summary>
	/// Attack speed is multiplied instead: a speed of 1 at phase speed 1.25 becomes 1.25.
	/// </summary>
	private float GetAttackSpeed(BrainAttackType brainAttackType)
	{
		return attackSpeed[brainAttackType] * phaseSpeed[phase];
	}

	/// <summary>
	/// The stun length is multiplied by phase speed, so it grows as phases speed up: 2 s at phase
	/// speed 1.5 gives 3 s.
	/// </summary>
	private float InactiveDuration
	{
		get
		{
			if (Phase == BrainPhase.Cutscene)
			{
				return cutsceneInactiveDuration * phaseSpeed[phase];
			}
			
			return inactiveDuration * phaseSpeed[phase];
		}
	}
	
	public float PhaseSpeed
	{
		get { return phaseSpeed[phase]; }
	}
	
	public BrainState State
	{
		get { return state; }
	}

	public BrainPhase Phase
	{
		get { return phase; }
	}
	
	protected override void OnCreate()
	{
		// Every damage check on the brain's health goes through BeforeDamage.
		health.ValidateDamage = BeforeDamage;

		foreach (var brainCollider in hitBrainColliders.Values)
		{
			brainCollider.sharedMaterial = physicMaterial;
		}

		// Every attack type is seeded with zero, so the lookups in ShouldAttack and Trigger always
		// find a key.
		foreach (BrainAttackType attackType in Enum.GetValues(typeof(BrainAttackType)))
		{
			attackTypeCount.Add(attackType, 0);
		}
	}

	private void Start()
	{
		SetPhase(BrainPhase.Phase1);
		// -1 matches no attack type, so the first alternating choice in ShouldAttack starts on the
		// left side.
		lastAttackType = (BrainAttackType)(-1);
		Idle();
	}
	
	private void Idle()
	{
		if (state == BrainState.Dead)
		{
			return;
		}
		
		checkAttack.Start();
		state = BrainState.Idle;
	}

	public void OnTriggerEnter2D(Collider2D collision)
	{
		Health targetHealth;
		// Trigger contact kills anything with a Health only while an attack is running.
		if (state == BrainState.Attacking && collision.GetComponentInChildren<Health>(out targetHealth))
		{
			targetHealth.Kill(transform, damageType);
		}
	}

	public void OnCollisionEnter2D(Collision2D collision)
	{
		Character character;
		if (killOnCollide && collision.gameObject.GetComponent(out character))
		{
			character.Components.Health.Kill(transform, DamageType.Electricity);
		}
	}
	
	public bool OnShieldHit(Collision2D collision, ShieldPosition position, bool hit) 
	{
		// Only objects on the cannon layer can strike a shield. Anything else is handled as an
		// ordinary collision, which kills characters when killOnCollide is set.
		if (collision.collider != null && collision.collider.gameObject.layer == cannonLayer.ToLayer())
		{
			// hit is the shield's own already-hit flag, and the return value becomes that flag, so
			// each shield reacts to one cannon hit.
			if (!hit && !preventShieldHit) 
			{
				// With no contact point there is nowhere to place the impact, so the hit is not
				// counted.
				if (collision.GetContacts(Contacts) == 0)
				{
					return false;
				}

				// Stops any running stun or attack coroutine so the shield sequence takes over.
				StopCurrentAction();

				animation.HitForceFieldImpact(Contacts[0].point);
				StartCoroutine(HitShield(position));

				return true;
			}
		}
		else
		{
			OnCollisionEnter2D(collision);
		}

		return false;
	}
	
	private IEnumerator HitShield(ShieldPosition position) 
	{
		preventShieldHit = true;
		
		// The state guard keeps the inactivate signal and the stun animation from starting twice
		// if the brain is already stunned.
		if (state != BrainState.Inactive)
		{
			state = BrainState.Inactive;
			OnInactivate.Send();
			StartCoroutine(animation.Stun(1.75f));
		}

		health.SetInvincible(true);
		forceFieldHitCount++;
		lastShieldHit = position;
		lastAttackCooldown.Stop();

		// A second hit, whichever shield it lands on, disables the force field.
		if (forceFieldHitCount >= 2) 
		{
			animation.DisableForceField();
		}

		switch (lastShieldHit)
		{
			case ShieldPosition.Left:
				OnLeftShieldHit.Send();
				break;

			case ShieldPosition.Right:
				OnRightShieldHit.Send();
				break;
		}

		yield return waitFewSeconds;
		
		OnActivate.Send();
		// force skips CanAttack, which would fail while the state is Inactive.
		Attack(BrainAttackType.CircularAttack, force: true);

		// The phase changes after the attack is set up, so this circular attack still uses the old
		// phase's timings.
		switch (forceFieldHitCount) 
		{
			case 1:
				SetPhase(BrainPhase.Phase2);
				break;

			case 2:
				SetPhase(BrainPhase.Phase3);
				break;
		}
	}

	public bool BeforeDamage(Parameters parameters)
	{
		// Outside Phase3 this always returns false. The only effect there is that an eye hit
		// during an attack stuns the brain.
		if (phase != BrainPhase.Phase3)
		{
			if (state == BrainState.Attacking && parameters.ContainsKey("Id"))
			{
				var id = parameters.GetValue<string>("Id");
				if (id == "eye")
				{
					animation.HitSprite(id, false);					
					HitEye();
				}
			}

			return false;
		}

		// In Phase3 every damage check is accepted.
		return true;

	}

	public void HitEye()
	{
		StopCurrentAction();
		StartCoroutine(Stun());
	}
	
	public void OnDamage(Parameters parameters)
	{
		if (parameters.ContainsKey("Id"))
		{
			animation.HitSprite(parameters.GetValue<string>("Id"));
			return;
		}

		animation.HitAllSprites();
	}
	
	public void OnDie(Parameters parameters)
	{
		state = BrainState.Dead;
		
		foreach (var hitBrainCollider in hitBrainColliders.Values)
		{
			hitBrainCollider.enabled = false;
		}

		animation.Die();
		OnDeath.Send();
	}

	

	public void Update()
	{
		if (state != BrainState.Dead) 
        {
            // Balcony attacks come first, then full sweeps, then plain sweeps. Attack still
            // rejects the pick while the cooldown runs or the brain is not idle.
            if (state != BrainState.Attacking && checkAttack.IsComplete()) 
            {
                BrainAttackType currentAttackType;
                if (ShouldAttack(BrainAttackType.AttackLeftTop, BrainAttackType.AttackRightTop, allowSameAttack: true, attackType: out currentAttackType)) 
                {
                    Attack(currentAttackType);
                }
                else if (ShouldAttack(BrainAttackType.FullLeftSweep, BrainAttackType.FullRightSweep, allowSameAttack: false, attackType: out currentAttackType)) 
                {
                    Attack(currentAttackType);
                }

                else if (ShouldAttack(BrainAttackType.LeftSweep, BrainAttackType.RightSweep, allowSameAttack: false, attackType: out currentAttackType)) 
                {
                    Attack(currentAttackType);
                }
            }
        }
	}
	
	/// <summary>
	/// Phase1, Cutscene and Phase2 enable only the shield colliders. Phase3 leaves the colliders as
	/// they are until UpdatePhase enables the lobes.
	/// </summary>
	public void SetPhase(BrainPhase newPhase)
	{
		phase = newPhase;
		animation.SpeedMutliplier = phaseSpeed[phase];

		switch (phase) 
		{
			case BrainPhase.Phase1:
			case BrainPhase.Cutscene:
				ComponentSingleton<MusicPlayer>.Instance.SetBrainBeat(1);
				UpdateCollider(false, true);
				break;

			case BrainPhase.Phase2:
				ComponentSingleton<MusicPlayer>.Instance.SetBrainBeat(2);
				UpdateCollider(false, true);
				break;

			case BrainPhase.Phase3:
				ComponentSingleton<MusicPlayer>.Instance.SetBrainBeat(3);
				break;
		}
	}
	
	private void UpdatePhase()
	{
		// Runs only after the forced circular attack that follows a shield hit. By then the phase
		// has already advanced, so Phase2 here means the end of phase one.
		if (lastAttackType == BrainAttackType.CircularAttack) 
		{
			switch (phase) {
				case BrainPhase.Phase2:
					OnEndPhase1.Send();
					break;

				case BrainPhase.Phase3:
					UpdateCollider(true, false);
					OnEndPhase2.Send();
					break;
			}
		}
	}
	
	private void UpdateCollider(bool lobes, bool shields) 
	{
		hitBrainColliders[BrainCollider.LeftLobe].enabled = lobes;
		hitBrainColliders[BrainCollider.RightLobe].enabled = lobes;
		hitBrainColliders[BrainCollider.LeftShield].enabled = shields;
		hitBrainColliders[BrainCollider.RightShield].enabled = shields;
	}
	
	private void Attack(BrainAttackType brainAttackType, bool force = false) 
	{
		if (state == BrainState.Dead)
		{
			return;
		}
		
		if (force || CanAttack(brainAttackType)) 
		{			
			state = BrainState.Attacking;
			animation.SetAttackType(brainAttackType);
			animation.ChargeAttack();

			var chargeDuration = GetChargeDuration(brainAttackType);
			
			// The cooldown is only given its length here; StopAttack starts it once the attack
			// ends.
			lastAttackCooldown.Duration = GetAttackCooldown(brainAttackType);
			
			var speed = GetAttackSpeed(brainAttackType);
			
			animation.Fire(chargeDuration, speed);
			

			lastAttackType = brainAttackType;
		}
	}
	
	private bool CanAttack(BrainAttackType brainAttackType) 
	{
		return lastAttackCooldown.IsCompleteOrStopped() && state == BrainState.Idle; 
	}
	
	/// <summary>
	/// With allowSameAttack, the side with the higher count wins and a tie goes left: counts 2 and
	/// 1 pick the left attack. Without it, the sides alternate: after LeftSweep it picks
	/// RightSweep, unless the right count is zero, in which case it picks LeftSweep again.
	/// </summary>
	private bool ShouldAttack(BrainAttackType attackLeft, BrainAttackType attackRight, bool allowSameAttack, out BrainAttackType attackType) 
    {
        int attackLeftCount = attackTypeCount[attackLeft];
        int attackRightCount = attackTypeCount[attackRight];

        if (attackLeftCount > 0 || attackRightCount > 0)
        {
            attackType = attackLeftCount >= attackRightCount ? attackLeft : attackRight;
            if (!allowSameAttack)
            {
                attackType = lastAttackType == attackLeft ? attackRight : attackLeft;
                if (attackType == attackLeft && attackLeftCount <= 0)
                {
                    attackType = attackRight;
                }
                else if (attackType == attackRight && attackRightCount <= 0)
                {
                    attackType = attackLeft;
                }
            }
            return true;
        }

        // Placeholder value for the out parameter; callers act only on a true result.
        attackType = BrainAttackType.AttackLeftTop;
        return false;
    }

	public void StopAttack() 
	{
		// A finished cannon attack reopens the shields to further hits.
		if (lastAttackType == BrainAttackType.AttackLeftCannon || lastAttackType == BrainAttackType.AttackRightCannon)
		{
			preventShieldHit = false;
		}

		health.SetInvincible(false);
		UpdatePhase();

		// If no shield hit is pending, the brain idles and the cooldown starts. Otherwise the
		// cannon on the side that was hit fires next.
		if ((int)lastShieldHit < 0) 
		{
			Idle();
			lastAttackCooldown.Start();
		}
		else 
		{
			AttackCannon();
		}
	}

	private void AttackCannon() 
	{
		// Idle and a stopped cooldown together make CanAttack pass, so the cannon attack is not
		// blocked.
		Idle();
		lastAttackCooldown.Stop();

		if (lastShieldHit == ShieldPosition.Left)
		{
			Attack(BrainAttackType.AttackLeftCannon);
			OnAttackLeftCannon.Send();
		}
		else 
		{
			Attack(BrainAttackType.AttackRightCannon);
			OnAttackRightCannon.Send();
        }

		// Clears the pending hit so the next StopAttack goes back to idle.
		lastShieldHit = (ShieldPosition)(-1);
	}
	
	/// <summary>
	/// Stuns for InactiveDuration and returns to idle afterwards. It also reopens the shields, so a
	/// stun from an eye hit lets cannon hits count again.
	/// </summary>
	public IEnumerator Stun()
	{
		if (state == BrainState.Dead)
		{
			yield break;
		}
		
		preventShieldHit = false;
		state = BrainState.Inactive;
		OnInactivate.Send();
		yield return StartCoroutine(animation.Stun(InactiveDuration));
		OnActivate.Send();
		Idle();
	}

	private void Trigger(BrainAttackType brainAttackType, int count)
	{
		attackTypeCount[brainAttackType] += count;
	}
	
	private void StopCurrentAction()
	{
		// Stops the animation controller's coroutines as well, so a charge or stun that is running
		// there does not keep going.
		StopAllCoroutines();
		animation.StopAllCoroutines();
	}
	
	[SignalReceiver]
	public void SetCutscenePhase()
	{
		SetPhase(BrainPhase.Cutscene);
	}
	
	[SignalReceiver]
	public void EnterLeftBalcony()
	{
		Trigger(BrainAttackType.AttackLeftTop, 1);
	}
	
	[SignalReceiver]
	public void ExitLeftBalcony()
	{
		Trigger(BrainAttackType.AttackLeftTop, -1);
	}
	
	[SignalReceiver]
	public void EnterRightBalcony()
	{
		Trigger(BrainAttackType.AttackRightTop, 1);
	}
	
	[SignalReceiver]
	public void ExitRightBalcony()
	{
		Trigger(BrainAttackType.AttackRightTop, -1);
	}
	
	[SignalReceiver]
	public void EnterLeftAisle()
	{
        // In Phase3 an aisle counts toward the full sweep and clears the plain sweep count; in
        // other phases it counts toward the plain sweep and clears the full sweep count.
        switch (Phase)
        {
            case BrainPhase.Phase3:
                Trigger(BrainAttackType.FullLeftSweep, 1);
                attackTypeCount[BrainAttackType.LeftSweep] = 0;
                break;

            default:
                Trigger(BrainAttackType.LeftSweep, 1);
                attackTypeCount[BrainAttackType.FullLeftSweep] = 0;
                break;
        }
	}
    
	[SignalReceiver]
	public void ExitLeftAisle()
	{
        switch (Phase)
        {
            case BrainPhase.Phase3:
                Trigger(BrainAttackType.FullLeftSweep, -1);
                attackTypeCount[BrainAttackType.LeftSweep] = 0;
                break;

            default:
                Trigger(BrainAttackType.LeftSweep, -1);
                break;
        }
	}
	
	[SignalReceiver]
	public void EnterRightAisle()
	{
        switch (Phase)
        {
            case BrainPhase.Phase3:
                Trigger(BrainAttackType.FullRightSweep, 1);
                attackTypeCount[BrainAttackType.RightSweep] = 0;
                break;

            default:
                Trigger(BrainAttackType.RightSweep, 1);
                break;
        }
	}
    
	[SignalReceiver]
	public void ExitRightAisle()
	{
        switch (Phase)
        {
            case BrainPhase.Phase3:
                Trigger(BrainAttackType.FullRightSweep, -1);
                attackTypeCount[BrainAttackType.RightSweep] = 0;
                break;

            default:
                Trigger(BrainAttackType.RightSweep, -1);
                break;
        }
	}
}

[Serializable]
public class SpriteIdentifier : UnityDictionary<string, tk2dBaseSprite>
{
	protected override void OnDeserialize()
	{
	}
}

[Serializable]
public class BrainColliderIdentifier : UnityDictionary<BrainCollider, Collider2D>
{
	/// <summary>
	/// Enum keys are looked up through BrainColliderComparer, which is set once deserialization
	/// finishes.
	/// </summary>
	protected override void OnDeserialize()
	{
		SetComparer(BrainColliderComparer.Instance);
	}
}

[Serializable]
public class BrainPhaseTimings : UnityDictionary<BrainPhase, float>
{
	protected override void OnDeserialize()
	{
		SetComparer(BrainPhaseComparer.Instance);
	}
}

[Serializable]
public class BrainAttackTimings : UnityDictionary<BrainAttackType, float>
{
	protected override void OnDeserialize()
	{
		SetComparer(BrainAttackTypeComparer.Instance);
	}
}

/// <summary>
/// Compares enum values directly and hashes each one by its integer value; the other two comparers
/// do the same for their types.
/// </summary>
public class BrainPhaseComparer : IEqualityComparer<BrainPhase>
{
	private static BrainPhaseComparer instance;

	public static BrainPhaseComparer Instance
	{
		get { return instance ?? (instance = new BrainPhaseComparer()); }
	}

	public bool Equals(BrainPhase x, BrainPhase y)
	{
		return x == y;
	}

	public int GetHashCode(BrainPhase type)
	{
		return (int) type;
	}
}

public class BrainAttackTypeComparer : IEqualityComparer<BrainAttackType>
{
	private static BrainAttackTypeComparer instance;

	public static BrainAttackTypeComparer Instance
	{
		get { return instance ?? (instance = new BrainAttackTypeComparer()); }
	}

	public bool Equals(BrainAttackType x, BrainAttackType y)
	{
		return x == y;
	}

	public int GetHashCode(BrainAttackType type)
	{
		return (int) type;
	}
}

public class BrainColliderComparer : IEqualityComparer<BrainCollider>
{
	private static BrainColliderComparer instance;

	public static BrainColliderComparer Instance
	{
		get { return instance ?? (instance = new BrainColliderComparer()); }
	}

	public bool Equals(BrainCollider x, BrainCollider y)
	{
		return x == y;
	}

	public int GetHashCode(BrainCollider type)
	{
		return (int) type;
	}
}
