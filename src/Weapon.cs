/*
 * Moves a weapon through idle, aiming, firing, reloading and empty states, spending one shot per
 * hit and refilling the magazine on a timer. The Attacker on the same GameObject holds the target
 * and its own attack state. CharacterBehaviour decides whether attacking is allowed and is told
 * about new targets, lost aim, reloads and an empty magazine.
 */
using UnityEngine;

public enum WeaponState
{
	Idle,
	Aiming,
	Firing,
	Reloading,
	Empty
}

public enum ReloadType
{
	Magazine,
	ShellByShell
}

public class Weapon : MonoBehaviour
{
	public ReloadType ReloadType;
	public bool AllowAttack = true;
	[SerializeField]
	private float damage = 1f;
	[SerializeField]
	private int magazine;
	[SerializeField]
	private float attackRange = 3f;
	[SerializeField]
	private float movingAttackRange = 2f;
	[SerializeField]
	private float aimRange = 5f;
	[SerializeField]
	private Timer reloadTimer;
	private int shots;
	private Transform visibleTarget;
	private CharacterBehaviour behaviour;

	public WeaponState State { get; private set; }
	public Attacker Attack { get; private set; }

	public bool IsEmpty
	{
		get { return shots == 0; }
	}

	private void Awake()
	{
		behaviour = GetComponent<CharacterBehaviour>();
		Attack = GetComponent<Attacker>();
		// Idle writes Attack.State, so Attack must already be fetched. With magazine 0 the weapon
		// starts Empty.
		shots = magazine;
		Idle(true);
	}

	private void Update()
	{
		if (State == WeaponState.Reloading && reloadTimer.IsComplete())
		{
			// ShellByShell adds one shot per timer run and restarts the timer until the magazine
			// is full: going from 2 to 5 takes three runs. Magazine refills at once.
			shots = ReloadType == ReloadType.ShellByShell ? shots + 1 : magazine;
			if (shots < magazine)
			{
				reloadTimer.Start();
				return;
			}
			State = WeaponState.Idle;
			behaviour.OnReloaded();
		}
		// This check runs in the same frame a reload ends, so a waiting target is fired at without
		// delay.
		if ((State == WeaponState.Idle || State == WeaponState.Aiming) && AllowAttack && Attack.HasTarget() && behaviour.CanAttack())
		{
			State = WeaponState.Firing;
			Attack.State = AttackerState.Attacking;
		}
	}

	public void SetVisibleTarget(Transform target)
	{
		visibleTarget = target;
	}

	public void RemoveVisibleTarget()
	{
		visibleTarget = null;
	}

	public bool HasVisibleTarget()
	{
		return visibleTarget != null;
	}

	public void SetTarget(Transform target)
	{
		Attack.Target = target;
		Attack.Targeting = true;
		Attack.State = AttackerState.StartAiming;
		behaviour.OnTargetAcquired();
	}

	public void RemoveTarget()
	{
		// OnStopAiming is sent only when a target existed and the weapon was engaged. The
		// Attacker's target is cleared either way.
		if (Attack.HasTarget() && (State == WeaponState.Aiming || State == WeaponState.Firing || State == WeaponState.Reloading))
		{
			behaviour.OnStopAiming();
		}
		Attack.RemoveTarget();
	}

	public bool HasTarget()
	{
		return Attack.HasTarget();
	}

	public bool IsTarget(Transform target)
	{
		return Attack.Target == target;
	}

	public bool CloserThanCurrentTarget(Transform target, bool horizontal)
	{
		return Attack.IsCloserThanCurrentTarget(target, horizontal);
	}

	public bool IsTargetMoving(Transform target)
	{
		var body = target.GetComponent<Rigidbody2D>();
		// A target without a Rigidbody2D counts as still.
		return body != null && body.velocity.x != 0f;
	}

	public bool TargetHasSameDirection(Transform target)
	{
		// True when the target's horizontal velocity has the sign of this weapon's facing. The
		// target must have a Rigidbody2D.
		return target.GetComponent<Rigidbody2D>().velocity.x * transform.right.x > 0f;
	}

	public bool IsInAttackRange(Transform target, bool horizontal)
	{
		return Attack.Distance(target, horizontal) <= attackRange;
	}

	public bool IsInMovingAttackRange(Transform target, bool horizontal)
	{
		return Attack.Distance(target, horizontal) <= movingAttackRange;
	}

	public bool IsInAimRange(Transform target, bool horizontal)
	{
		return Attack.Distance(target, horizontal) <= aimRange;
	}

	public void Idle(bool stopReload)
	{
		// Without stopReload a running reload is kept, so StopForceAim cannot cut one short.
		if (stopReload || State != WeaponState.Reloading)
		{
			State = IsEmpty ? WeaponState.Empty : WeaponState.Idle;
			Attack.State = AttackerState.Idle;
		}
	}

	public void Aim()
	{
		// Aim never interrupts a reload, and the Attacker aims only when it has a target.
		if (State != WeaponState.Reloading)
		{
			State = IsEmpty ? WeaponState.Empty : WeaponState.Aiming;
			Attack.State = Attack.HasTarget() ? AttackerState.Aiming : AttackerState.Idle;
		}
	}

	public void ForceAim()
	{
		Aim();
	}

	public void StopForceAim()
	{
		Idle(false);
	}

	public void StartReload()
	{
		State = WeaponState.Reloading;
		Attack.State = AttackerState.Idle;
		reloadTimer.Start();
	}

	public void AttackHit()
	{
		Health health;
		if (Attack.HasTarget() && Attack.Target.gameObject.GetComponent(out health))
		{
			health.Damage(damage, transform, Attack.DamageType);
		}
		Attack.State = AttackerState.FinishAttack;
		// With 1 shot left, this hit empties the magazine. Empty then keeps Update from firing
		// until StartReload.
		if (--shots == 0)
		{
			State = WeaponState.Empty;
			behaviour.OnMagazineEmpty();
		}
	}
}
