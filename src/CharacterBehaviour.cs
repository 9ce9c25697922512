/*
 * Base for character behaviours. OnCreate caches the character's components and OnAwake calls the
 * virtual Initialize, which sets the default speed and makes the character selectable. The State
 * setter calls OnStateChanged only on a real change. Frozen is read by CanAttack and CanMove,
 * while the other flags are only stored here for subclasses and callers. The nested reset class
 * saves State and Frozen and later restores them while clearing the sense, attacker and assailant
 * settings; nearly every reaction is abstract and left to subclasses.
 */
using System;
using UnityEngine;

public enum BehaviourState
{
	Idle,
	StartAlert,
	Alerted,
	Fleeing,
	Charging,
	Attacking,
	Attacked,
	Scared,
	Screamed
}

/// <summary>
/// Requiring Character means OnCreate's lookup of Character finds one.
/// </summary>
[RequireComponent(typeof(Character))]
public abstract class CharacterBehaviour : BaseBehaviour
{
	public Tag EnemyTag = Tag.Zombie;
	/// <summary>
	/// Landing speed absorbed without damage; ApplyFallDamage subtracts it from the impact speed.
	/// </summary>
	public float MinLandingVelocity = 10f;
	[SerializeField]
	private Trigger vision;
	[SerializeField]
	private Trigger dangerZone;
	/// <summary>
	/// Backing field for State; write through State so OnStateChanged fires.
	/// </summary>
	private BehaviourState state;

	public Character Character { get; private set; }
	public Mover Mover { get; private set; }
	public Weapon Weapon { get; private set; }
	public Attacker Attacker { get; private set; }
	public Climber Climber { get; private set; }
	public VisionCone VisionCone { get; private set; }
	public Capsule Capsule { get; private set; }
	public Rigidbody2D Body { get; private set; }
	public Health Health { get; private set; }
	public Rage Rage { get; private set; }
	public Mutation Mutation { get; private set; }
	public EndGameTarget EndGameTarget { get; private set; }
	public Tags Tags { get; private set; }
	public AssetInstance Asset { get; private set; }
	public Trigger Vision { get { return vision; } }
	public Trigger DangerZone { get { return dangerZone; } }
	/// <summary>
	/// Set from outside; the reset class clears it back to null.
	/// </summary>
	public Attacker Assailant { get; set; }
	public MoveSpeed DefaultSpeed { get; set; }
	public bool Frozen { get; private set; }
	public bool SensesEnabled { get; protected set; }
	public bool SensesIgnored { get; private set; }
	public bool IsIgnoredByAttacker { get; private set; }
	public bool Selectable { get; private set; }

	/// <summary>
	/// True only in play mode, false while editing.
	/// </summary>
	public bool CanExecute
	{
		get { return Application.isPlaying; }
	}

	public BehaviourState State
	{
		get { return state; }
		set
		{
			// Same-value writes are ignored, so OnStateChanged runs only on a real transition,
			// e.g. Idle to Alerted, never Idle to Idle.
			if (state != value)
			{
				state = value;
				OnStateChanged();
			}
		}
	}

	/// <summary>
	/// Any component missing from the object leaves its property null.
	/// </summary>
	protected override void OnCreate()
	{
		base.OnCreate();
		Character = GetComponent<Character>();
		Mover = GetComponent<Mover>();
		Weapon = GetComponent<Weapon>();
		Attacker = GetComponent<Attacker>();
		Climber = GetComponent<Climber>();
		VisionCone = GetComponent<VisionCone>();
		Capsule = GetComponent<Capsule>();
		Body = GetComponent<Rigidbody2D>();
		Health = GetComponent<Health>();
		Rage = GetComponent<Rage>();
		Mutation = GetComponent<Mutation>();
		EndGameTarget = GetComponent<EndGameTarget>();
		Tags = GetComponent<Tags>();
		Asset = GetComponent<AssetInstance>();
	}

	protected override void OnAwake()
	{
		// Initialize is virtual, so a subclass override runs here too.
		Initialize();
	}

	public virtual void Initialize()
	{
		// InitializeDefaultSpeed is abstract; each subclass chooses its DefaultSpeed, which Mover
		// uses when MoveOnStart is set.
		InitializeDefaultSpeed();
		Selectable = true;
	}

	public virtual void SetIdle()
	{
		State = BehaviourState.Idle;
	}

	protected virtual void OnStateChanged()
	{
	}

	public virtual bool CanAttack()
	{
		// A frozen character cannot attack, and neither can one whose weapon is Empty.
		return !Frozen && Weapon.State != WeaponState.Empty;
	}

	public virtual bool CanMove()
	{
		// Mover counts as grounded when it is neither Falling nor Pushed.
		return !Frozen && Mover.IsGrounded;
	}

	public virtual void IgnoreSenses(bool ignored)
	{
		SensesIgnored = ignored;
	}

	public virtual void StopCurrentAction()
	{
		// Here only the attacker's target is dropped; overrides may stop more.
		Attacker.RemoveTarget();
	}

	public void Freeze(bool freeze)
	{
		Frozen = freeze;
	}

	public void IgnoredByAttacker(bool ignored)
	{
		IsIgnoredByAttacker = ignored;
	}

	public void EnableSelection(bool enable)
	{
		Selectable = enable;
	}

	public void ApplyFallDamage(float velocity)
	{
		// Only the speed above the threshold hurts; e.g. with the default 10, a landing at 14
		// deals 4 damage.
		Health.Damage(velocity - MinLandingVelocity, transform, DamageType.None);
	}

	public abstract void OnGameObjectDeserialized();
	public abstract void SetActive(bool active);
	public abstract void InitializeDefaultSpeed();
	public abstract void OnMutationStart(CharacterMutation mutation, bool playAnimation);
	public abstract void OnDirectionChange();
	public abstract void OnSpeedChange();
	protected abstract void CancelClimb();
	public abstract void OnStuck();
	public abstract void OnImminentFall();
	public abstract void OnApplyForce();
	public abstract void OnHitGround(float velocity);
	public abstract void OnHitWall(Vector2 normal);
	public abstract void WillExplodeNearby(Vector3 position, float radius);
	public abstract void CanStepOverWall();
	public abstract void OnInteractNearby(GameObject interact);
	public abstract void OnVision(GameObject target);
	public abstract void OnVisionLost(GameObject target);
	public abstract void AimToward(float angle, bool speedBased, float setAngleDuration, bool playStartAim, bool playDeviations, bool keepAlerted, Utils.Range stayDeviationAngle, float deviationDuration, bool saveCurrentAngle, Action onComplete = null);
	public abstract void StopAiming(bool playStopAim, bool resetVision);
	public abstract void OnDanger(GameObject dangerGo);
	public abstract void OnWakeUp(GameObject waker);
	public abstract void OnAlert(GameObject alert);
	public abstract void OnAlert(GameObject alert, Vector3 position, float radius);
	public abstract void OnIdle();
	public abstract void ApplyMutationFromBlocker(CharacterMutation mutation);
	public abstract void OnTargetAcquired();
	public abstract void OnTargetLost();
	public abstract void OnStopAiming();
	public abstract void OnTargetMissed();
	public abstract void OnGrabbed(Transform assailantTransform);
	public abstract void OnAttackStart();
	public abstract void OnAttack();
	public abstract void OnAttackHit();
	public abstract void OnAttackStop();
	public abstract void OnReloaded();
	public abstract void ApplyMutationEffect(CharacterMutation mutation);
	public abstract void CancelMutationEffect();
	public abstract void OnSacrificeStart();
	public abstract void OnStartPatroll(bool ignoreSenses);
	public abstract void StartJump();
	public abstract void OnJump();
	public abstract void JumpFall();
	public abstract void StartSpit();
	public abstract void OnSpit();
	public abstract void StopSpit();
	public abstract void OnMagazineEmpty();
	public abstract void OnWeaponEmpty();
	public abstract void OnFall();
	public abstract void OnDamage(Parameters param = null);
	public abstract void OnDie(Parameters param = null);
	public abstract void Select();
	public abstract void DeSelect();
	public abstract void Mutate(CharacterMutation mutation);
	public abstract void OnScared();
	public abstract void OnScreamStart(Vector3 screamPosition);
	public abstract void OnScreamEnd();
	public abstract void EnableSenses(bool state);

	/// <summary>
	/// Save captures State and Frozen; Reset restores them and also clears ignored senses,
	/// attacker-ignoring and the assailant, whatever they were when saved.
	/// </summary>
	protected class ResetCharacterBehaviour : ResetBaseComponent
	{
		private BehaviourState state;
		private bool frozen;

		public void Save(CharacterBehaviour component)
		{
			base.Save(component);
			state = component.State;
			frozen = component.Frozen;
		}

		public void Reset(CharacterBehaviour component)
		{
			base.Reset(component);
			component.IgnoreSenses(false);
			component.IgnoredByAttacker(false);
			component.Assailant = null;
			// Frozen is restored before State, so an OnStateChanged override fired by the State
			// write reads the saved frozen flag.
			component.Freeze(frozen);
			// Goes through the setter, so OnStateChanged fires only if the saved state differs
			// from the current one.
			component.State = state;
		}
	}
}
