/*
 * Runs a human character's reactions as a per-frame state machine. Update dispatches on State to
 * one routine per state, while sense and event callbacks move State among Idle, StartAlert,
 * Alerted, Fleeing, Charging, Attacking, Attacked, Scared and Screamed. These callbacks include
 * OnVision, OnDanger, OnAlert, OnDamage, OnScreamStart and the attacker hooks. Timers bound how
 * long each state lasts, and the OnStateChanged override stops most of them, so state routines
 * start their own timer lazily. Aiming tweens the vision cone's deviation angle with DOTween,
 * keeping the tweens in aimToward and aimDeviation so StopAimTweens can kill them first. Alerts
 * spread through pooled alert-effect objects, and the nested ResetHumanBehaviour restores a pooled
 * instance on despawn.
 */
using DG.Tweening;
using System;
using UnityEngine;

[SerializeInEditor("Behaviour", false)]
[RequireComponent(typeof(HumanAnimationController))]
public class HumanBehaviour : CharacterBehaviour
{
	#region Public fields

	/// <summary>
	/// Set in Initialize with an as-cast of the character asset, so it is null for any other asset
	/// type. Vision, aim and explosion settings are all read from it.
	/// </summary>
	public HumanAsset SharedAsset { get; private set; }
	/// <summary>
	/// Cast from AnimationController in OnCreate. RequireComponent keeps a HumanAnimationController
	/// on the same object.
	/// </summary>
	public HumanAnimationController HumanAnimation { get; private set; }

	/// <summary>
	/// These accessors read through Character.Components on each call rather than caching, so they
	/// follow whatever component the character currently holds.
	/// </summary>
	public Stopper Stopper
	{
		get
		{
			return Character.Components.Stopper;
		}

	}

	public Patroller Patroller
	{
		get
		{
			return this.Character.Components.Patroller;
		}
	}

	public Interact Interact
	{
		get
		{
			return this.Character.Components.Interact;
		}
	}

	public Trigger AlertZone
	{
		get
		{
			return this.Character.Components.AlertZone;
		}
	}

	public AlertReporter AlertReporter
	{
		get
		{
			return this.Character.Components.AlertReporter;
		}
	}

	public PhysicObjectThrower PhysicObjectThrower
	{
		get
		{
			return this.Character.Components.PhysicObjectThrower;
		}
	}

	/// <summary>
	/// Holds the position of an enemy alert stored by RelayAlert until HandleAlert uses and clears
	/// it. OnScreamStart also drops it, and null means no pending enemy alert.
	/// </summary>
	public Vector3? AlertPosition { get => alertPosition; }
	/// <summary>
	/// Captured by SaveMovingState before a landing, target acquisition or scream stops the human.
	/// AfterHitGround reads it to resume walking and then clears it.
	/// </summary>
	public bool WasMoving { get; private set; }
    
	#endregion

	#region Unity fields

	/// <summary>
	/// Radius this human passes to Character.OnAlert when it raises an alert itself. RelayAlert
	/// uses it unchanged for enemy sources and scales it by AlertRelayRatio for the rest.
	/// </summary>
	[SerializeField]
	public float AlertRelayRadius = 4f;
	/// <summary>
	/// Prefabs spawned by RelayAlert. The continuous one is used when RelayAlertOverTime is set and
	/// is tracked in alerter until AlertRelayTimer completes; the one-shot one is not tracked after
	/// spawning.
	/// </summary>
	[SerializeField]
	private Transform oneshotAlerter;
	[SerializeField]
	private Transform continuousAlerter;

	/// <summary>
	/// OnDie ANDs this with AllowRise for the death type, so a forbidding death turns it off on
	/// this instance.
	/// </summary>
	[SerializeInEditor("Rise On Death", false)]
	public bool RiseOnDeath = true;
	/// <summary>
	/// Multiplier for non-enemy alert radii in RelayAlert. At 0 the radius becomes 0, which is
	/// below the 0.5 spawn threshold, so nothing is relayed.
	/// </summary>
	[Range(0f, 1f)]
	public float AlertRelayRatio;
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool RelayAlertOverTime;
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool VisionFollowTarget;

	/// <summary>
	/// Amount passed to MutationSelector.GainDna when the human dies.
	/// </summary>
	[SerializeInEditor("ADN Gain", false)]
	public int AdnGainOnDeath = GameConf.AdnGain;
	/// <summary>
	/// Chooses reactions in HandleTarget, HandleAlert, SetCorneredOnFlee, Flee and OnDamageEnd.
	/// Combative attacks or charges, Neutral attacks with narrower movement, and Fearfull flees or
	/// becomes scared.
	/// </summary>
	public HumanAttitude Attitude;

	#endregion

	#region Custom fields

	/// <summary>
	/// Kept only for a continuous alerter, so Update can despawn it once AlertRelayTimer completes.
	/// </summary>
	private AlertEffect alerter;
	private Vector3? alertPosition;
	/// <summary>
	/// Set by SetCorneredOnFlee; while true, Flee takes its cornered branch instead of running
	/// away. It is cleared when speed becomes nonzero, when the scared timer ends, and when a flee
	/// timer ends under FleeBeforeZombieExplode.
	/// </summary>
	[SerializeField]
	private bool cornered;

	//Timers
	public Timer FleeChangeDirection;
	/// <summary>
	/// Restarted by each sighting and by the alert helpers. Its completion ends the alert animation
	/// in UpdateAlertedState, and OnAlertEnd reuses its Duration for IgnoreHumanAlertTimer.
	/// </summary>
	public Timer AlertedTimer;
	public Timer AlertRelayTimer;
	/// <summary>
	/// While this runs after an alert has ended, CanBeAlerted accepts only sources carrying an
	/// enemy tag.
	/// </summary>
	public Timer IgnoreHumanAlertTimer;
	/// <summary>
	/// Bounds one flee leg. Its Duration also sets how long a continuous relay alerter lives.
	/// </summary>
	public Timer FleeingTimer;
	public Timer ScaredTimer;
	public Timer FlipTimer;
	public Timer ScreamedTimer;
	/// <summary>
	/// Started when the target is lost without follow-vision. On completion UpdateAlertedState
	/// stops the human and returns it to a standing alert.
	/// </summary>
	public Timer TargetLostTimer;

	[SerializeInEditor("Random Flip", false)]
	public bool RandomFlip = false;
	/// <summary>
	/// Sampled with RandomFlipSeed, which is incremented after each draw, so consecutive flip
	/// intervals use different seeds.
	/// </summary>
	public Utils.Range FlipTimeRange;
	public Utils.Range IdleChangeTimeRange;
	/// <summary>
	/// OnPaint draws a value in [-10000, 10000), and the reset sets it back to 0.
	/// </summary>
	[SerializeInEditor("Random Flip Seed", false)]
	public int RandomFlipSeed;
	[SerializeInEditor("Invert Rise Direction", false)]
	public bool InvertRiseDirection;
	/// <summary>
	/// When set, OnAlert makes the human scared instead of running its state switch.
	/// </summary>
	[SerializeInEditor("Scared On Alert", false)]
	public bool SetScaredOnAlert;

	/// <summary>
	/// OnGameObjectDeserialized mirrors this into the Vip tag, and the reset clears both.
	/// </summary>
	[SerializeInEditor("Is Vip", false)]
	public bool IsVip;

	//Attack related
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool IsContaminable = false;
	/// <summary>
	/// OnScreamStart returns immediately when set.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool ResistScream = false;
	/// <summary>
	/// When false, a grab calls IgnoredByAttacker(true) and its release calls
	/// IgnoredByAttacker(false).
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool AllowMultipleAttackers = false;
	/// <summary>
	/// OnGrabbed does nothing unless set, and UpdateAttackedState checks for a grab release only
	/// when set.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool GrabbedOnAttacked = false;
	/// <summary>
	/// OnAttack turns invincibility on and OnAttackStop turns it off.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool InvincibleOnAttack = false;

	/// <summary>
	/// OnDamage returns immediately when set.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool IgnoreDamages = false;
	/// <summary>
	/// Lets WillExplodeNearby trigger a flee and turns senses off while fleeing. It also gives
	/// cornered non-fearful humans the branch in Flee that faces the danger and runs.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool FleeBeforeZombieExplode = false;
	/// <summary>
	/// Only used by the Neutral attitude: it allows walking toward targets that are not moving.
	/// </summary>
	[SerializeInEditor(retrieveInPrefabMode = true)]
	public bool MoveTowardStaticTargets = false;

	/// <summary>
	/// Last object accepted by OnDanger. A different danger while fleeing with an empty weapon
	/// makes the human scared, and a repeat of it while charging or attacking is handled as a
	/// target.
	/// </summary>
	private Transform previousDanger;
	/// <summary>
	/// aimToward holds the current aim tween or OnTargetLost's delayed call, and aimDeviation holds
	/// the sweep. StopAimTweens kills both.
	/// </summary>
	private Tween aimDeviation;
	private Tween aimToward;
	/// <summary>
	/// Saved by AimToward when saveCurrentAngle is set, and aimed back to after the target is lost.
	/// </summary>
	private float previousDeviationAngle;
	/// <summary>
	/// True while running from an imminent explosion through Flee's cornered branch.
	/// WillExplodeNearby ignores further explosions while it is set.
	/// </summary>
	private bool fleeingExplosion;
	/// <summary>
	/// Damage parameters from the latest OnDamage, read again by OnDamageEnd.
	/// </summary>
	private Parameters lastDamages;

	#endregion

	#region Methods

	#region Unity methods

	/// <summary>
	/// Base initialization runs only when CanExecute, but SharedAsset is assigned either way.
	/// </summary>
	public override void Initialize()
	{
		if (this.CanExecute)
		{
			base.Initialize();
		}
        this.SharedAsset = this.Asset.Asset as HumanAsset;
	}

	/// <summary>
	/// Keeps the Vip tag matching IsVip after deserialization, adding it when set and removing it
	/// otherwise.
	/// </summary>
	public override void OnGameObjectDeserialized()
	{
		if (IsVip)
		{
			Tags.AddTags(Tag.Vip);
			return;
		}
		Tags.RemoveTags(Tag.Vip);
	}

	protected override void OnCreate()
	{
		base.OnCreate();
		// Null if the controller is any other type, and every animation call below goes through
		// it.
		this.HumanAnimation = this.AnimationController as HumanAnimationController;
	}

	private void OnPaint()
	{
		// Range is max-exclusive for ints, so the seed lies in -10000..9999.
		this.RandomFlipSeed = UnityEngine.Random.Range(-10000, 10000);
	}

    /// <summary>
    /// Unfreezes the human and registers it with the kill-humans end condition. OnDespawned removes
    /// it again.
    /// </summary>
    private void OnSpawned()
    {
        this.Freeze(false);
        ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition.Add(this);
    }

    /// <summary>
    /// After the base idle, kills aim tweens and drops the current action, which sets Idle and
    /// clears the weapon target. It then stops the timers so no state timer completes on the idle
    /// human.
    /// </summary>
    public override void SetIdle()
	{
		base.SetIdle();
		StopAimTweens();
		this.StopCurrentAction();
		StopAllTimers();
	}

	public override void SetActive(bool active)
	{
		// Reads enabled before it is overwritten, so registration changes only on a real toggle.
		// Activating an already enabled human, or deactivating a disabled one, leaves
		// KillHumanCondition alone.
		if (active) {
			if(!enabled)
				ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition.Add(this);
		} else if(enabled)
			ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition.Remove(this);

		EnableSenses(active);
		EnableSelection(active);
		Capsule.enabled = active;
		enabled = active;
		if (!active)
		{
			this.Mover.Stop(false);		
		}
		HumanAnimation.SetActive(active);
	}

	public override void InitializeDefaultSpeed()
	{
		// The default speed is set only when a mover exists.
		if (this.Mover != null)
		{
			this.DefaultSpeed = MoveSpeed.Walk;
		}
	}

	public override void OnMutationStart(CharacterMutation mutation, bool playAnimation)
	{

	}

	private void Update()
	{
		// While Frozen no state routine runs. The weapon's visible target is still cleared at the
		// end of each Update, so OnVision must set it again for each frame the target stays seen.
		if (!this.Frozen)
		{
			switch (this.State)
			{
				case BehaviourState.Idle: this.UpdateIdleState(); break;
				case BehaviourState.Alerted: this.UpdateAlertedState(); break;
				case BehaviourState.Fleeing: this.UpdateFleeingState(); break;
				case BehaviourState.Charging: this.UpdateChargingState(); break;
				case BehaviourState.Attacked: this.UpdateAttackedState(); break;
				case BehaviourState.Scared: this.UpdateScaredState(); break;
				case BehaviourState.Screamed: this.UpdateScreamState(); break;
			}

			// A continuous relay alerter lives for AlertRelayTimer's span and is then returned to
			// the pool.
			if (this.RelayAlertOverTime && this.AlertRelayTimer.IsComplete()) {
				ComponentSingleton<GamePoolManager>.Instance.Despawn(this.alerter.transform, null, false);
				this.alerter = null;
			}
		}
		this.Weapon.RemoveVisibleTarget();
	}

	private void UpdateIdleState()
	{
		// An active patrol owns the human: Acting is left alone and Interrupted is resumed, and
		// only otherwise does idle logic run.
		switch (this.Patroller.State)
		{
			case Patroller.PatrolState.Acting: return;
			case Patroller.PatrolState.Interrupted: this.ResumePatrol(); return;
		}

		// Moving cancels the flip countdown, while standing starts or continues it.
		if (this.Mover.State != MoveableState.Stand)
		{
			this.FlipTimer.Stop();
		}
		else
		{
			if (this.RandomFlip)
			{
				// Each draw consumes a seed. For example, starting at seed 5, the first interval
				// uses 5, the next uses 6, and a turn plays only if the human is still idle and
				// standing.
				if (!this.FlipTimer.Started)
				{
					this.FlipTimer.Start(this.FlipTimeRange.GetRandom(this.RandomFlipSeed++));
				}
				if (this.FlipTimer.IsComplete())
				{
					this.FlipTimer.Start(this.FlipTimeRange.GetRandom(this.RandomFlipSeed++));
					if (this.State == BehaviourState.Idle && this.Mover.State == MoveableState.Stand)
					{
						this.HumanAnimation.PlayTurn();
					}
				}
			}
			// Senses switched off by a shove, fall or scream come back once the human is grounded
			// and standing or walking.
			if (!this.Frozen && !this.SensesEnabled &&
				this.Mover.IsGrounded && (this.Mover.State == MoveableState.Moving || this.Mover.State == MoveableState.Stand))
			{
				this.EnableSenses(true);
			}
		}
	}

	private void ResumePatrol()
	{
		// Senses come back before the patrol resumes.
		this.EnableSenses(true);
		this.Patroller.Resume();
	}

	private void UpdateAlertedState()
	{
		// Started lazily because a state change stops it. On completion the human stops and plays
		// the alert-end animation.
		if (!this.AlertedTimer.Started)
		{
			this.AlertedTimer.Start();
		}
		if (this.AlertedTimer.IsComplete())
		{
			this.Mover.Stop(false);
			this.HumanAnimation.PlayAlertEnd();
		}
		if (this.TargetLostTimer.IsComplete())
		{
			this.WasMoving = false;
			this.Mover.Stop(false);
			this.ContinueAlert();
			this.HumanAnimation.PlayAlertStand();
		}
		// With a follow-vision asset, an attacker still targeting but holding no target reports
		// the loss.
		if (this.SharedAsset.VisionFollowTarget && this.Attacker.Targeting && !this.Attacker.HasTarget())
		{
			Character.OnTargetLost();
		}
	}

	private void UpdateFleeingState()
	{
		if (this.State == BehaviourState.Fleeing) {
			if (!this.FleeingTimer.Started)
			{
				this.FleeingTimer.Start();
			}
			// When the flee leg ends, the human turns back and re-alerts only if grounded, without
			// a weapon target, and not climbing, falling, pushed or stepping. Otherwise it
			// rechecks every 0.5 s, so a human falling at expiry turns back 0.5 s after landing at
			// the earliest.
			if (this.FleeingTimer.IsComplete())
			{
				if (this.FleeBeforeZombieExplode)
				{
					this.EnableSenses(true);
					this.cornered = false;
					this.fleeingExplosion = false;
				}
				if (this.Mover.IsGrounded && !this.Weapon.HasTarget() && 
					this.Mover.State != MoveableState.Climbing &&
					this.Mover.State != MoveableState.Falling &&
					this.Mover.State != MoveableState.Pushed &&
					this.Mover.State != MoveableState.Stepping)
				{
					this.Mover.Stop(false);
					this.Mover.InvertOrientation();
					this.RestartAlert();
				}
				else
				{
					this.FleeingTimer.Start(0.5f);
				}
			}
		}
	}

	/// <summary>
	/// Reacts to an obstacle: stuck, imminent fall, a failed door, a quick second turn, or a new
	/// threat while fleeing. A fleeing human is marked cornered, optionally turns, stops, and
	/// becomes scared if Fearfull or Alerted otherwise. A charging one just stops, and any other
	/// grounded, non-attacking one gets a Move toward its inverted orientation at speed None.
	/// </summary>
	private void SetCorneredOnFlee(bool changeDirection)
	{
		if (this.Frozen)
		{
			return;
		}
		if (this.State == BehaviourState.Fleeing)
		{
			this.cornered = true;
			if (changeDirection)
			{
				this.Mover.InvertOrientation();
			}
			this.Mover.Stop(false);
			if (this.Attitude == HumanAttitude.Fearfull)
			{
				this.SetScared();
			}
			else
			{
				this.State = BehaviourState.Alerted;
			}
		}
		else if (this.State == BehaviourState.Charging)
		{
			this.Mover.Stop(false);
		}
		else if (this.Attacker.State != AttackerState.Attacking && this.Mover.IsGrounded)
		{
			this.Mover.Move(this.Mover.Orientation.Invert(), MoveSpeed.None, false);
		}
	}

	private void UpdateAttackedState()
	{
		// A grab ends when the assailant is gone, inactive, or targeting something else. The human
		// is then released, stopped and put back on alert.
		if (this.GrabbedOnAttacked && this.IsGrabbed)
		{
			if (this.Assailant == null || !this.Assailant.gameObject.activeInHierarchy || this.Assailant.Target != this.transform)
			{
				this.CancelGrab();
				this.Assailant = null;
				if (!this.AllowMultipleAttackers)
				{
					this.IgnoredByAttacker(false);
				}
				this.Mover.Stop(false);
				this.RestartAlert();
				this.HumanAnimation.PlayAlertStand();
			}
		}
	}

	private void UpdateScaredState()
	{
		// The Started check keeps OnScared from firing again when SetScared has already started
		// the timer.
		if (!this.ScaredTimer.Started)
		{
			this.ScaredTimer.Start();
			Character.OnScared();
		}

		// Clearing cornered and previousDanger lets the next threat trigger a fresh flee.
		if (this.ScaredTimer.IsComplete())
		{
			this.cornered = false;
			this.previousDanger = null;
			this.RestartAlert();
		}
	}

	private void UpdateScreamState()
	{
		if (this.ScreamedTimer.IsComplete())
		{
			this.HumanAnimation.OnScreamEnd();
		}
	}

	private void UpdateChargingState()
	{
		if (!this.Weapon.HasVisibleTarget())
		{
			Character.OnTargetLost();
		}
	}
	#endregion

	#region Reset

	/// <summary>
	/// Stops the flip, scream, alert, flee, scared and target-lost timers, clears the
	/// explosion-flee flag, and recentres the cone. IgnoreHumanAlertTimer, AlertRelayTimer and
	/// FleeChangeDirection keep running across the change.
	/// </summary>
	protected override void OnStateChanged()
	{
		base.OnStateChanged();
		this.FlipTimer.Stop();
		this.ScreamedTimer.Stop();
		this.AlertedTimer.Stop();
		this.fleeingExplosion = false;
		this.FleeingTimer.Stop();
		this.ScaredTimer.Stop();
		this.VisionCone.ResetDirection();
		this.TargetLostTimer.Stop();
	}

	public override void OnDirectionChange()
	{
		this.VisionCone.ResetDirection();
		// While fleeing, a first turn opens a 0.5 s window, and a second turn while it is still
		// running counts as being cornered.
		if (this.State == BehaviourState.Fleeing)
		{
			this.FleeChangeDirection.Update();
			if (!this.FleeChangeDirection.Started)
			{
				this.FleeChangeDirection.Start(.5f);
			}
			else
			{
				this.SetCorneredOnFlee(false);
			}
		}
	}

	public override void OnSpeedChange()
	{
		this.IgnoredByAttacker(false);
		this.Weapon.Idle(true);
		// Stopping ends a moving attack and the explosion flee, and restores senses if fleeing.
		// Starting to move clears cornered state, aim, stopper, climbing, weapon target and
		// assailant, and restores normal vision.
		if (this.Mover.CurrentSpeed == MoveSpeed.None)
		{
			this.fleeingExplosion = false;
			this.StopMovingAttack();
			if (this.State == BehaviourState.Fleeing)
			{
				this.EnableSenses(true);
			}
		}
		else
		{
			this.cornered = false;
			this.StopAimTweens();
			this.Stopper.SetActive(false);
			this.Climber.ResetState();
			this.Weapon.RemoveTarget();
			this.Assailant = null;
			this.ResetVision();
		}
	}

	protected override void CancelClimb()
	{
		this.HumanAnimation.ResetStepping();
		this.Mover.Fall();
	}
	#endregion

	#region Senses

	/// <summary>
	/// Restores the idle cone from the asset with zero deviation. The aim methods swap in the Aim*
	/// values instead.
	/// </summary>
	public void ResetVision()
	{
		this.VisionCone.RayCount = this.SharedAsset.RayCount;
		this.VisionCone.Angle = this.SharedAsset.FieldOfView;
		this.VisionCone.Distance = this.SharedAsset.Distance;
		this.VisionCone.DeviationAngle = 0f;
		this.VisionCone.UpdateAngles(true);
	}
	#endregion

	#region Health

	public override void OnStuck()
	{
		this.SetCorneredOnFlee(true);
	}

	public override void OnImminentFall()
	{
		this.SetCorneredOnFlee(true);
	}

	/// <summary>
	/// A pushed human leaves stepping and stops being ignored by attackers. Unless senses are
	/// ignored, it goes idle then alerted, with senses and weapon target off until it lands.
	/// </summary>
	public override void OnApplyForce()
	{
		this.Character.AfterStepping(false);
		this.IgnoredByAttacker(false);
		if (this.SensesIgnored)
		{
			return;
		}
		this.SetIdle();
		this.ContinueAlert();
		this.EnableSenses(false);
		this.Weapon.RemoveTarget();
	}

	public override void OnHitGround(float velocity)
	{
		this.EnableSenses(true);
		// The threshold is inclusive. For example, with a minimum of 10, a landing at 9.9 deals
		// nothing and 10 deals damage.
		if (velocity >= this.MinLandingVelocity)
		{
			this.ApplyFallDamage(velocity);
		}
		// Saved before stopping so AfterHitGround can resume a walk.
		this.SaveMovingState();
		this.Mover.Stop(false);
	}

	public override void OnHitWall(Vector2 normal)
	{
		if (!this.Mover.IsGrounded)
		{
			// Airborne hits push away and down. For example, a wall normal (1,0) gives an impulse
			// of (0.5,-0.5).
			this.Body.AddForce((normal + Vector2.down) * 0.5f, ForceMode2D.Impulse);
		}
	}

	/// <summary>
	/// Checked in priority order: moving platform, patrol follow or push, fleeing (resumes
	/// running), then a saved walk.
	/// </summary>
	public void AfterHitGround()
	{
		if (this.Mover.OnMovingObject)
		{
			this.Mover.Stop(true);
		}
		else if (this.Patroller.State == Patroller.PatrolState.Following || this.Patroller.State == Patroller.PatrolState.Pushed)
		{
			this.Patroller.OnHitGround();
		}
		else if (this.State == BehaviourState.Fleeing)
		{
			this.Mover.Move(MoveSpeed.Run, true);
		}
		else if (this.WasMoving)
		{
			this.Mover.Move(this.DefaultSpeed, true);
		}
		this.WasMoving = false;
	}

	private void SaveMovingState()
	{
		this.WasMoving = this.Mover.CurrentSpeed > MoveSpeed.None;
	}

	public override void WillExplodeNearby(Vector3 position, float radius)
	{
		// Ignored if already fleeing or screamed, already fleeing an explosion, frozen, or with
		// senses ignored.
		if (FleeBeforeZombieExplode && State != BehaviourState.Fleeing && State != BehaviourState.Screamed && !fleeingExplosion && !Frozen && !SensesIgnored)
		{
			this.Flee(position);
		}
	}


	public override void CanStepOverWall()
	{
		Mover.CanStepOver();
	}


	#endregion


	#region Detection

	#region Interactables

	/// <summary>
	/// Only inactive doors are handled. The human stops and tries to open the door, resuming at the
	/// saved speed on success; on failure it is treated as cornered and turns around.
	/// </summary>
	public override void OnInteractNearby(GameObject interact)
	{
		if (this.Frozen || interact == null)
		{
			return;
		}
		if (!interact.GetTags().HasAny(Tag.Interactable))
		{
			return;
		}
		if (!this.Interact.IsReady())
		{
			return;
		}
		BaseBehaviour behaviour = this.Interact.GetInteractableBehaviour(interact);
		InteractableState state = this.Interact.GetInteractableState(interact);
		if (behaviour is DoorBehaviour && state == InteractableState.Inactive)
		{
			MoveSpeed speed = this.Mover.Stop(false);
			if (this.Interact.TryInteract(interact))
			{
				this.Mover.Move(speed, false);
				return;
			}
			this.SetCorneredOnFlee(true);
		}
	}
	#endregion

	#region Targeting

	public override void OnVision(GameObject target)
	{
		if (IsGrabbed || State == BehaviourState.StartAlert || target == null)
		{
			return;
		}
		// Each sighting restarts AlertedTimer and re-marks the visible target that Update clears.
		AlertedTimer.Start();
		this.Weapon.SetVisibleTarget(target.transform);
		// Idle raises an alert, active states go through HandleTarget, and Scared just stops.
		switch (this.State)
		{
			case BehaviourState.Idle:
				Character.OnAlert(target, target.transform.position, AlertRelayRadius);
				break;
			case BehaviourState.Alerted:
			case BehaviourState.Fleeing:
			case BehaviourState.Charging:
			case BehaviourState.Attacking:
				this.HandleTarget(target.transform);
				break;
			case BehaviourState.Scared:
				this.Mover.Stop(false);
				break;
		}
		this.UpdateVision(target.gameObject);
	}

	public override void OnVisionLost(GameObject target)
	{
		// Only losing the current attack target matters: the weapon target is dropped and the
		// weapon returns to aiming.
		if (target.transform == this.Attacker.Target)
		{
			this.Weapon.RemoveTarget();
			this.Weapon.Aim();
		}
    }

	public override bool CanAttack()
	{
		return this.Weapon.State != WeaponState.Reloading && base.CanAttack();
	}

	/// <summary>
	/// Ignored unless the target is closer than the current one. A fleeing human with an empty
	/// weapon that meets a new threat becomes scared instead of engaging.
	/// </summary>
	private void HandleTarget(Transform target)
	{
		if (!this.Attacker.IsCloserThanCurrentTarget(target, false))
		{
			return;
		}
		this.Patroller.Interrupt();
		if (State == BehaviourState.Fleeing && this.Weapon.State == WeaponState.Empty && this.previousDanger != null && this.previousDanger != target)
		{
			this.SetScared();
			return;
		}
		switch (this.Attitude)
		{
			// Combative approaches unless already in range. Static targets use attack range; a
			// target moving the same way while walking uses moving-attack range; any other uses
			// aim range.
			case HumanAttitude.Combative:
				bool moveToTarget = this.Climber.CanMoveForward();
				if (moveToTarget)
				{
					if (!this.Weapon.IsTargetMoving(target))
					{
						moveToTarget = !this.Weapon.IsInAttackRange(target, false);
					}
					else if (this.Mover.State == MoveableState.Moving && this.Weapon.TargetHasSameDirection(target))
					{
						moveToTarget = !this.Weapon.IsInMovingAttackRange(target, false);
					}
					else
					{
						moveToTarget = !this.Weapon.IsInAimRange(target, false);
					}
				}
				this.AttackTarget(moveToTarget, target);
				break;
			case HumanAttitude.Neutral:
				// Neutral approaches only static targets beyond moving-attack range, and only with
				// MoveTowardStaticTargets.
				bool moveTowardStatic = this.MoveTowardStaticTargets && !this.Weapon.IsTargetMoving(target) && 
					!this.Weapon.IsInMovingAttackRange(target, false) && this.Climber.CanMoveForward();
				this.AttackTarget(moveTowardStatic, target);
				break;
			// Fearfull flees, or is treated as cornered if already fleeing.
			case HumanAttitude.Fearfull:
				if (this.State == BehaviourState.Fleeing)
				{
					this.SetCorneredOnFlee(false);
				}
				else
				{
					this.Flee(target.position);
				}
				break;
		}
	}

	private void AttackTarget(bool moveToTarget, Transform target)
	{
		// When it cannot move or attack, the human flees only if it can move and its weapon is
		// empty. Otherwise it charges or stops and aims.
		bool canMove = this.CanMove();
		bool canAttack = this.CanAttack();
		if (!canMove || !canAttack)
		{
			if (canMove && this.Weapon.State == WeaponState.Empty)
			{
				this.Flee(target.position);
			}
			return;
		}
		if (moveToTarget)
		{
			this.MoveToTarget(target);
			return;
		}
		this.SetTarget(target);
	}

	/// <summary>
	/// Freezes, disarms and shields the human before spawning the explosion asset and killing it.
	/// The index must be valid for ExplosionAssets.
	/// </summary>
	public void Explode(int explosionIndex)
	{
		this.Freeze(true);
		this.Attacker.RemoveTarget();
		this.Health.SetInvincible(true);
		this.Mover.Stop(false);
		this.EnableSelection(false);
		this.EnableSenses(false);
		this.SharedAsset.ExplosionAssets[explosionIndex].CreateGameObject(null, this.transform.position, true, false);
		this.Health.Kill(null, DamageType.None, true, null);
	}

	public override bool CanMove()
	{
		return !this.IsGrabbed && base.CanMove();
	}

	private void MoveToTarget(Transform target)
	{
		// Charges toward the position at this moment. UpdateChargingState drops the charge once
		// the target leaves sight.
		this.State = BehaviourState.Charging;
		this.Mover.MoveToward(target.position, MoveSpeed.Run);
	}

	/// <summary>
	/// Faces and stops, then re-arms targeting on the same target, or switches only when there is
	/// no target or the new one is closer.
	/// </summary>
	private void SetTarget(Transform target)
	{
		this.VisionCone.ResetDirection();
		this.Mover.LookToward(target.position);
		this.Mover.Stop(false);
		if (this.Weapon.IsTarget(target))
		{
			this.Weapon.Attack.Targeting = true;
		}
		else if (!this.Weapon.HasTarget() || this.Weapon.CloserThanCurrentTarget(target, false))
		{
			this.Weapon.SetTarget(target);
		}
    }

    /// <summary>
    /// Acts only with VisionFollowTarget. It switches to aim vision and tweens deviation to angle
    /// over setAngleDuration, which is a speed when speedBased, rotating the effect each step. On
    /// completion it calls onComplete and then starts the sweep, heading first to the min side for
    /// negative angles.
    /// </summary>
    public override void AimToward(float angle, bool speedBased, float setAngleDuration, bool playStartAim, bool playDeviations, bool keepAlerted, Utils.Range stayDeviationAngle, float deviationDuration, bool saveCurrentAngle, Action onComplete = null)
	{
		if (this.VisionFollowTarget)
		{
			if (saveCurrentAngle) {
				this.previousDeviationAngle = angle;
			}
				
			this.ContinueAlert();
			this.StopAimTweens();
			this.Weapon.ForceAim();
			this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
			this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
			this.VisionCone.Distance = this.SharedAsset.AimDistance;
			this.aimToward = DOTween.To(() => this.VisionCone.DeviationAngle, delegate(float amount)
			{
				this.VisionCone.DeviationAngle = amount;
			}, angle, setAngleDuration).SetSpeedBased(speedBased).SetEase(Ease.InOutQuad).OnUpdate(delegate()
			{
				this.UpdateTopRotation(keepAlerted);
			}).OnComplete(delegate
			{
				if (onComplete != null)
				{
					onComplete();
				}
				this.AimDeviation(playDeviations, angle, keepAlerted, stayDeviationAngle, deviationDuration, Mathf.Sign(angle) < 0);
			});
			if (playStartAim)
			{
				this.HumanAnimation.StartAim();
			}
			else
			{
				this.HumanAnimation.Aim();
			}
		}
	}

	/// <summary>
	/// Blocks weapon attacks while tweening onto the target angle, and allows them again when the
	/// tween completes.
	/// </summary>
	private void AimTarget(float angle, float duration, bool keepAlerted)
	{
		if (this.VisionFollowTarget)
		{
			AllowShooting(false);
			this.StopAimTweens();
			this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
			this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
			this.VisionCone.Distance = this.SharedAsset.AimDistance;
			this.aimToward = DOTween.To(() => this.VisionCone.DeviationAngle, delegate(float amount)
			{
				this.VisionCone.DeviationAngle = amount;
			}, angle, duration).SetEase(Ease.InOutQuad).OnUpdate(delegate()
			{
				this.UpdateTopRotation(keepAlerted);
			}).OnComplete(()=> AllowShooting(true));
		}
	}

	private void AllowShooting(bool allow) {
		this.Weapon.AllowAttack = allow;
	}

	/// <summary>
	/// Each leg goes to defaultangle plus the range's min or max, then recurses toward the other
	/// side. For example, default 20 with range (-5, 5) alternates between 15 and 25; with
	/// playDeviations false the running sweep is killed.
	/// </summary>
	private void AimDeviation(bool playDeviations, float defaultangle, bool keepAlerted, Utils.Range stayDeviationAngle, float setAngleDuration, bool targetMin)
	{
		if (playDeviations)
		{
			float target = defaultangle + (targetMin ? stayDeviationAngle.MinValue : stayDeviationAngle.MaxValue);
			this.aimDeviation = DOTween.To(() => this.VisionCone.DeviationAngle, delegate(float amount)
			{
				this.VisionCone.DeviationAngle = amount;
			}, target, setAngleDuration).SetEase(Ease.InOutQuad).OnUpdate(delegate ()
			{
				this.UpdateTopRotation(keepAlerted);
			}).OnComplete(delegate
			{
				this.AimDeviation(true, defaultangle, keepAlerted, stayDeviationAngle, setAngleDuration, !targetMin);
			});
            return;
		}
		this.aimDeviation.Kill(false);
	}

	/// <summary>
	/// Acts only with VisionFollowTarget. It also ends the alert, putting the human back to Idle.
	/// </summary>
	public override void StopAiming(bool playStopAim, bool resetVision)
	{
		if (this.VisionFollowTarget)
		{
			this.StopAimTweens();
			this.Weapon.StopForceAim();
			if (playStopAim)
			{
				this.HumanAnimation.StopAim();
			}
			if (resetVision)
			{
				this.ResetVision();
			}
			AlertedTimer.Stop();
			State = BehaviourState.Idle;
        }
	}

	private void UpdateTopRotation(bool keepAlerted)
	{
		if (keepAlerted)
		{
			RestartAlert();
		}
		float angle = VisionCone.DeviationAngle;
		// The angle is mirrored when transform.right points exactly left, so the effect rotation
		// follows the facing. keepAlerted restarts the alert on every step.
		if (this.transform.right == Vector3.left)
		{
			angle = -angle;
		}
		HumanAnimation.EffectAnimator.transform.localRotation = Quaternion.Euler(0f,0f, angle);
    }

    private void UpdateVision(GameObject target)
	{
		// Applies only to the current attack target while attacks are allowed, so not during an
		// AimTarget tween. It snaps the cone and effect rotation to the target and re-alerts.
		if (this.VisionFollowTarget && this.Weapon.AllowAttack && target.transform == this.Attacker.Target)
		{
			this.RestartAlert();
			this.StopAimTweens();
			float angle = this.VisionCone.LookAt(this.GetTargetAimPosition(target), this.SharedAsset.VisionAngleRange);
			this.HumanAnimation.EffectAnimator.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
			if (this.SharedAsset.OverrideOnAim)
			{
				this.VisionCone.RayCount = this.SharedAsset.AimRayCount;
				this.VisionCone.Angle = this.SharedAsset.AimFieldOfView;
				this.VisionCone.Distance = this.SharedAsset.AimDistance;
			}
		}
	}

	/// <summary>
	/// Characters are aimed at their capsule position, and anything else at its transform.
	/// </summary>
	private Vector3 GetTargetAimPosition(GameObject target)
	{
		Character character;
		if (target.GetComponent<Character>(out character))
		{
			return character.Components.Capsule.GetPosition();
		}
		return target.transform.position;
	}
	#endregion

	public override void OnDanger(GameObject dangerGo)
	{
		// The early returns leave previousDanger unchanged, so an ignored danger does not count as
		// the last one.
		if (dangerGo == null || State == BehaviourState.StartAlert || State == BehaviourState.Attacked)
		{
			return;
		}
		if (!this.CanBeAlerted(dangerGo))
		{
			return;
		}
		if (dangerGo.HasAllTags(Tag.NoDanger))
		{
			return;
		}
		Transform danger = dangerGo.transform;
		if (this.IsGrabbed)
		{
			return;
		}
		switch (this.State)
		{
			case BehaviourState.Idle:
				this.Character.OnAlert(dangerGo, danger.position, AlertRelayRadius);
				break;
			case BehaviourState.Fleeing:
				if (this.Weapon.State == WeaponState.Empty && this.previousDanger != null && this.previousDanger != danger)
				{
					this.SetScared();
				}
				break;
			// A repeat danger, or any danger other than the current target, is handled as a
			// target. Otherwise a danger in front jumps to the Alerted handling and may trigger a
			// flee.
			case BehaviourState.Charging:
			case BehaviourState.Attacking:
				if (danger == this.previousDanger || (this.Attacker.HasTarget() && danger != this.Attacker.Target))
				{
					this.HandleTarget(danger);
				}
				else if (this.Attacker.IsInFront(danger))
				{
					goto case BehaviourState.Alerted;
				}
				break;
			case BehaviourState.Scared:
				SetScared();
				break;
			case BehaviourState.Alerted:
				if (this.CanReactToDanger())
				{
					this.Flee(danger.position);
				}
				break;
		}
		this.previousDanger = danger;
	}

	public override void OnWakeUp(GameObject waker) {
    }

	/// <summary>
	/// Melee attackers cannot react while firing, finishing an attack or reloading; others cannot
	/// while firing or starting to aim. Both also need CanMove.
	/// </summary>
	private bool CanReactToDanger()
	{
		if (this.Attacker.DamageType == DamageType.Melee)
		{
			bool cantReact = this.Weapon.State == WeaponState.Firing || this.Attacker.State == AttackerState.FinishAttack;
			return this.CanMove() && !cantReact && this.Weapon.State != WeaponState.Reloading;
		}
		bool cantAim = this.Weapon.State == WeaponState.Firing || this.Attacker.State == AttackerState.StartAiming;
		return this.CanMove() && !cantAim;
	}

	/// <summary>
	/// A screamed human does not flee, and a frozen one only has its patrol interrupted. An
	/// uncornered, grounded human starts a flee leg away from danger, or toward it with runToward.
	/// </summary>
	public void Flee(Vector3 danger, bool runToward=false)
	{
		if (this.State == BehaviourState.Screamed)
		{
			return;
		}
		this.Patroller.Interrupt();
		if (this.Frozen)
		{
			return;
		}
		if (!this.cornered)
		{
			if (this.Mover.IsGrounded)
			{
				this.FleeingTimer.Start();
				this.State = BehaviourState.Fleeing;
				this.Weapon.RemoveTarget();
				if (runToward) {
					this.Mover.MoveToward(danger, MoveSpeed.Run);
				} else {
				this.Mover.MoveOpposite(danger, MoveSpeed.Run);
				}
				if (this.FleeBeforeZombieExplode)
				{
					this.EnableSenses(false);
					this.Weapon.RemoveTarget();
				}
			}
		} 
		else if (this.Attitude != HumanAttitude.Fearfull)
		{
			if (this.FleeBeforeZombieExplode) {
				if (this.Mover.IsGrounded) {
					fleeingExplosion = true;
					this.FleeingTimer.Start();
					this.State = BehaviourState.Fleeing;
					this.Weapon.RemoveTarget();
					this.Mover.LookToward(danger);
					this.Mover.Move(MoveSpeed.Run, false);
					this.EnableSenses(false);
				}
			} else if (this.Weapon.State == WeaponState.Reloading && this.Weapon.ReloadType == ReloadType.ShellByShell)
			{
				if (!this.FleeChangeDirection.Started)
				{
					this.Mover.LookToward(danger);
				}
				this.Weapon.Idle(true);
			}
		}
		else if (this.Weapon.State == WeaponState.Empty)
		{
			this.SetScared();
		}
	}

	/// <summary>
	/// Stays alerted without reporting. RestartAlert also reports an alert start, and StartAlert
	/// enters StartAlert, clears the ignore window and sends the alerted signal.
	/// </summary>
	public void ContinueAlert()
	{
		this.State = BehaviourState.Alerted;
		this.AlertedTimer.Start();
	}

	public void RestartAlert()
	{
		this.State = BehaviourState.Alerted;
		this.AlertedTimer.Start();
		this.AlertReporter.ReportAlertStart();
	}

	public void StartAlert()
	{
		this.State = BehaviourState.StartAlert;
		this.AlertedTimer.Start();
		this.IgnoreHumanAlertTimer.Stop();
		this.AlertReporter.ReportAlertStart();

		Character.Components.CharacterSignalProxy.SendAlerted();
	}

	/// <summary>
	/// Null alerts are dropped. Others go through the character with this human's relay radius.
	/// </summary>
	public override void OnAlert(GameObject alert)
	{
		if (alert != null)
		{
			this.Character.OnAlert(alert, alert.transform.position, AlertRelayRadius);
		}
	}

	/// <summary>
	/// A null source skips the source checks but still needs CanReactToAlert. Idle stops, starts
	/// the alert and relays it; Alerted restarts for enemy sources and continues otherwise. Scared
	/// is scared again, and in other states only the patrol interrupt and sound update happen.
	/// </summary>
	public override void OnAlert(GameObject alert, Vector3 position, float radius)
	{
		if (SensesIgnored)
		{
			return;
		}
		if (alert != null)
		{
			if (!this.CanBeAlerted(alert))
			{
				return;
			}
		}
		else if (!CanReactToAlert())
		{
			return;
		}
		this.Patroller.Interrupt();
		ComponentSingleton<GameSoundManager>.Instance.UpdateAlert(1f);
		if (this.SetScaredOnAlert)
		{
			this.SetScared();
			return;
		}
		switch (this.State)
		{
			case BehaviourState.Scared: this.SetScared(); return;
			case BehaviourState.Alerted:
				if (alert != null)
				{
					if (alert.HasAnyTags(EnemyTag))
					{
						RestartAlert();
					}
					else
					{
						ContinueAlert();
					}
				}
				return;
			case BehaviourState.Idle:
				this.Mover.Stop(false);
				this.StartAlert();
				this.RelayAlert(alert, position, radius);
				return;
		}
	}

	/// <summary>
	/// Opens an ignore window as long as AlertedTimer's duration, goes idle, then walks at default
	/// speed if MoveOnStart is set or stops.
	/// </summary>
	public void OnAlertEnd()
	{
		this.IgnoreHumanAlertTimer.Start(this.AlertedTimer.Duration);
		this.AlertReporter.ReportAlertEnd();
		this.Character.OnIdle();
		if (this.Mover.MoveOnStart)
		{
			this.Mover.Move(this.DefaultSpeed, false);
			return;
		}
		this.Mover.Stop(false);
	}

	/// <summary>
	/// Rejects its own object, anything it cannot react to, non-enemy sources during the ignore
	/// window, and sneaky sources that are not in front.
	/// </summary>
	private bool CanBeAlerted(GameObject alert)
	{
		if (alert == gameObject && alert!=null) {
			return false;
		}
		if (!this.CanReactToAlert())
		{
			return false;
		}
		this.IgnoreHumanAlertTimer.IsComplete();
		if (this.IgnoreHumanAlertTimer.Started && !alert.HasAnyTags(EnemyTag))
		{
			return false;
		}
		bool isSneaky = alert.HasAllTags(Tag.Sneaky);
		bool isInFront = this.Attacker.IsInFront(alert.transform);
		return !isSneaky || isInFront;
	}

	/// <summary>
	/// Needs an unfrozen, grounded human with senses in use that is not screamed, attacked,
	/// charging or grabbed, and is standing or walking.
	/// </summary>
	private bool CanReactToAlert()
	{
		return !this.Frozen && !this.SensesIgnored && this.State != BehaviourState.Screamed && this.State != BehaviourState.Attacked && this.State != BehaviourState.Charging && !this.IsGrabbed && this.Mover.IsGrounded && (this.Mover.State == MoveableState.Stand || this.Mover.State == MoveableState.Moving);
	}

	/// <summary>
	/// Enemy alerts keep the full radius and store the position for HandleAlert; others are scaled
	/// by AlertRelayRatio. For example, 4 × 0.1 = 0.4 spawns nothing, while 4 × 0.25 = 1.0 spawns
	/// an alerter.
	/// </summary>
	private void RelayAlert(GameObject alert, Vector3 position, float radius)
	{
		bool isEnemy = false;
		if (alert != null) {
			isEnemy = alert.HasAnyTags(EnemyTag);
		}
		if (isEnemy) {
			this.alertPosition = position;
		}
		else {
			radius *= this.AlertRelayRatio;
		}
		if (radius > 0.5f) {
			this.alerter = ComponentSingleton<GamePoolManager>.Instance.Spawn(this.RelayAlertOverTime ? this.continuousAlerter : this.oneshotAlerter, this.AlertZone.transform, Vector3.zero).GetComponent<AlertEffect>();
			this.alerter.AlertRadius = radius;
			this.alerter.Alerter = gameObject;
			if (this.RelayAlertOverTime) {
				this.AlertRelayTimer.Start(this.FleeingTimer.Duration);
			}
			else {
				this.alerter = null;
			}
		}
	}

	/// <summary>
	/// Uses the pending enemy position once: Combative runs to it, while Neutral and Fearfull look
	/// toward it.
	/// </summary>
	public void HandleAlert()
	{
		this.State = BehaviourState.Alerted;
		if (this.alertPosition.HasValue)
		{
			HumanAttitude attitude = this.Attitude;
			if (attitude != HumanAttitude.Combative)
			{
				if (attitude == HumanAttitude.Neutral || attitude == HumanAttitude.Fearfull)
				{
					this.Mover.LookToward(this.alertPosition.Value);
				}
			}
			else
			{
				this.Mover.MoveToward(this.alertPosition.Value, MoveSpeed.Run);
			}
			this.alertPosition = null;
		}
	}

	/// <summary>
	/// Restarts ScaredTimer on every call, but fires OnScared only when the timer was not already
	/// running.
	/// </summary>
	private void SetScared()
	{
		this.Patroller.Interrupt();
		this.State = BehaviourState.Scared;
		if (!this.ScaredTimer.Started)
		{
			Character.OnScared();
		}
		this.ScaredTimer.Start();
	}

	public override void OnIdle()
	{
		this.State = BehaviourState.Idle;
	}
	#endregion

	#region Attacker

	public override void ApplyMutationFromBlocker(CharacterMutation mutation)
	{

	}

	/// <summary>
	/// Ignored while frozen or attacked. Follow-vision humans tween to the target over 0.25 s with
	/// attacks blocked; the stopper goes up, the moving state is saved, and an empty weapon reloads
	/// before the switch to Attacking.
	/// </summary>
	public override void OnTargetAcquired()
	{
		if (!this.Frozen && this.State != BehaviourState.Attacked)
		{
			if (this.VisionFollowTarget)
			{
				this.AimTarget(this.VisionCone.GetAngle(this.GetTargetAimPosition(this.Attacker.Target.gameObject), this.SharedAsset.VisionAngleRange, false), .25f, true);
			}
			this.TargetLostTimer.Stop();
			this.Stopper.SetActive(true);
			this.SaveMovingState();
			this.Mover.Stop(false);
			if (this.Weapon.IsEmpty)
			{
				this.ReloadWeapon();
			}
			this.State = BehaviourState.Attacking;
		}
	}

	/// <summary>
	/// Skipped while fleeing, scared, screamed, attacked or mid-attack. Follow-vision humans stay
	/// alerted and after 1 s aim back to previousDeviationAngle at speed 10, resuming patrol on
	/// completion; the delayed call sits in aimToward so StopAimTweens can kill it. Others, unless
	/// aiming, wait out TargetLostTimer.
	/// </summary>
	public override void OnTargetLost()
	{
		if (!this.Frozen && this.State != BehaviourState.Attacked && this.State != BehaviourState.Fleeing &&
			this.State != BehaviourState.Scared && this.State != BehaviourState.Screamed && this.Attacker.State!=AttackerState.Attacking && this.Attacker.State!=AttackerState.FinishAttack)
		{
			if (VisionFollowTarget) {
				ContinueAlert();
                TargetLostTimer.Stop();
                aimToward = Timer.DelayedCall(1f, delegate {
                    AimToward(previousDeviationAngle, true, 10f, false, false, false, default(Utils.Range), 0f, false, ResumePatrol);
                });
			} 
			else if (this.Attacker.State != AttackerState.Aiming && this.Attacker.State != AttackerState.StartAiming)
			{
				this.ContinueAlert();
				this.TargetLostTimer.Start();
			}
		}
	}

	/// <summary>
	/// The weapon is left alone while it is reloading so the reload can finish.
	/// </summary>
	public override void OnStopAiming()
	{
		this.StopAimTweens();
		this.Stopper.SetActive(false);
		if (this.Weapon.State != WeaponState.Reloading)
		{
			this.Weapon.Idle(true);
		}
		if (this.Attacker.HasTarget())
		{
			Character.OnTargetLost();
		}
		this.ResetVision();
	}

	public override void OnTargetMissed()
	{

	}
	#endregion

	#region Grabbing

	public bool IsGrabbed { get; private set; }

	/// <summary>
	/// Requires GrabbedOnAttacked and a human that is not stepping. The Attacker is looked up in
	/// the assailant's children, and the human faces it unless a flee turn is running before
	/// entering Attacked.
	/// </summary>
	public override void OnGrabbed(Transform assailantTransform)
	{
		if (!this.GrabbedOnAttacked || this.Mover.State == MoveableState.Stepping)
		{
			return;
		}
		this.StopAimTweens();
		this.Patroller.Interrupt();
		this.Assailant = assailantTransform.GetComponentInChildren<Attacker>();
		if (!this.FleeChangeDirection.Started)
		{
			this.Mover.LookToward(assailantTransform.position);
		}
		this.Mover.Stop(false);
		if (!this.AllowMultipleAttackers)
		{
			this.IgnoredByAttacker(true);
		}
		this.Stopper.SetActive(false);
		this.Weapon.Idle(true);
		this.State = BehaviourState.Attacked;
		this.IsGrabbed = true;
	}

	private void CancelGrab()
	{
		this.IgnoredByAttacker(false);
		this.IsGrabbed = false;
	}
	#endregion	

	#region Handling attack

	/// <summary>
	/// Pooled instance of the asset's moving_attack attachment, parented to this human, with at
	/// most one alive.
	/// </summary>
	public Transform MovingAttack { get; private set; }

	/// <summary>
	/// Does nothing without that attachment or when one is already spawned. The local offset is
	/// copied from the prefab.
	/// </summary>
	public void StartMovingAttack()
	{
		if (!this.SharedAsset.Attachments.ContainsKey("moving_attack"))
		{
			return;
		}
		Transform movingAttack = this.SharedAsset.Attachments["moving_attack"].transform;
		if (this.MovingAttack == null)
		{
			this.MovingAttack = ComponentSingleton<GamePoolManager>.Instance.Spawn(movingAttack, this.transform, Vector3.zero);
			this.MovingAttack.localPosition = movingAttack.localPosition;
		}
	}

	/// <summary>
	/// Called when speed drops to None and on reset.
	/// </summary>
	public void StopMovingAttack()
	{
		if (this.MovingAttack != null)
		{
			ComponentSingleton<GamePoolManager>.Instance.Despawn(this.MovingAttack, null, false);
			this.MovingAttack = null;
		}
	}

	public override void OnAttackStart()
	{
	}

	public override void OnAttack()
	{
		if (this.InvincibleOnAttack)
		{
			this.Health.SetInvincible(true);
		}
	}

	public override void OnAttackHit()
	{
		// A hit counts only while the weapon is still firing.
		if (!this.Frozen && this.Weapon.State == WeaponState.Firing)
		{
			this.Weapon.AttackHit();
		}
	}

	public override void OnAttackStop()
	{
		if (!this.Frozen)
		{
			if (!this.Weapon.HasTarget())
			{
				this.Weapon.RemoveTarget();
			}
			if (this.InvincibleOnAttack)
			{
				this.Health.SetInvincible(false);
			}
			this.Weapon.Aim();
		}
	}

	public override void OnReloaded()
	{
		this.Weapon.Aim();
	}

	/// <summary>
	/// Kill(false) ends the tweens without completing them, so their OnComplete callbacks do not
	/// run and the deviation sweep stops chaining.
	/// </summary>
	public void StopAimTweens()
	{
		this.aimToward.Kill(false);
		this.aimDeviation.Kill(false);
	}

    public override void ApplyMutationEffect(CharacterMutation mutation)
	{

	}

	public override void CancelMutationEffect()
	{

	}

	public override void OnSacrificeStart()
	{
	}

	public override void OnStartPatroll(bool ignoreSenses)
	{
		// Senses are only ever switched to ignored here, never back on.
		if (ignoreSenses)
		{
			this.IgnoreSenses(ignoreSenses);
		}
		this.StopCurrentAction();
	}

	public override void StartJump()
	{
	}

	public override void OnJump()
	{
	}

	public override void JumpFall()
	{
	}

	public override void StartSpit()
	{
	}

	public override void OnSpit()
	{
	}

	public override void StopSpit()
	{
	}

	public override void OnMagazineEmpty()
	{
		this.ReloadWeapon();
	}

	/// <summary>
	/// Reloading keeps the human in Attacking and standing still.
	/// </summary>
	private void ReloadWeapon()
	{
		this.State = BehaviourState.Attacking;
		this.Mover.Stop(false);
		this.Weapon.StartReload();
	}

	public override void OnWeaponEmpty()
	{
	}
	#endregion

	#region Damage
	/// <summary>
	/// A falling human stops stepping, drops attacker ignoring, and turns off senses, target and
	/// stopper until it lands.
	/// </summary>
	public override void OnFall()
	{
		this.Character.AfterStepping(false);
		this.IgnoredByAttacker(false);
		this.EnableSenses(false);
		this.Weapon.RemoveTarget();
		this.Stopper.SetActive(false);
	}

	/// <summary>
	/// Reads the Id, DamageType and Attacker keys from param, and an Id of "activate" reactivates
	/// the object. None puts a grounded human in Attacked; fire types make it sprint unless
	/// screamed; explosions re-alert it and stop it under NoForce; Spit does nothing more. Other
	/// types make it Attacked, facing the attacker, and stopped.
	/// </summary>
	public override void OnDamage(Parameters param = null)
	{
		if (this.Frozen || this.IgnoreDamages)
		{
			return;
		}
		if (!this.SensesEnabled)
		{
			this.EnableSenses(true);
		}
		this.StopAimTweens();
		this.Patroller.Interrupt();
		this.Stopper.SetActive(false);
		this.lastDamages = param;
		if (this.lastDamages != null)
		{
			if (lastDamages.GetValue<string>("Id") == "activate") {
				gameObject.SetActive(true);
			}
			switch (lastDamages.GetValue<DamageType>("DamageType"))
			{
				case DamageType.None:
					if (this.Mover.IsGrounded)
					{
						this.State = BehaviourState.Attacked;
						this.Weapon.Idle(true);
					}
					break;
				case DamageType.Fire:
				case DamageType.FireBall:
				case DamageType.Plasma:
					if (this.State != BehaviourState.Screamed && this.Mover.IsGrounded)
					{
						this.Mover.Move(MoveSpeed.Sprint, false);
					}
					break;
				case DamageType.Explosion:
				case DamageType.Boomer:
					this.RestartAlert();
					this.Weapon.Idle(true);
					if (gameObject.HasAnyTags(Tag.NoForce) && this.Mover.IsGrounded)
					{
						this.Mover.Stop(false);
					}
					break;
				case DamageType.Spit:
					break;
				default:
					if (this.Mover.IsGrounded)
					{
						this.State = BehaviourState.Attacked;
						this.Weapon.Idle(true);
						if (!this.FleeChangeDirection.Started)
						{
							this.Mover.LookToward(this.lastDamages.GetValue<Transform>("Attacker").position);
						}
						this.Mover.Stop(false);
					}
					break;
			}
		}
	}

	/// <summary>
	/// Returns to idle with senses on and, unless senses are ignored, reacts to the stored damage.
	/// For contamination or spit, Neutral and Fearfull flee from the attacker while Combative calls
	/// Flee toward it and then reaches ContinueAlert. Other types just continue the alert.
	/// </summary>
	public void OnDamageEnd()
	{
		this.Mover.Stop(false);
		this.SetIdle();
		this.EnableSenses(true);
		if (this.SensesIgnored)
		{
			return;
		}
		if (this.lastDamages != null)
		{
			if(lastDamages.GetValue<string>("Id") == "activate") {
				gameObject.SetActive(true);
			}
			Vector3 attackerPosition = this.lastDamages.GetValue<Transform>("Attacker").position;
			switch (lastDamages.GetValue<DamageType>("DamageType"))
			{
				case DamageType.Contamination:
				case DamageType.Spit:
					HumanAttitude attitude = this.Attitude;
					if (attitude != HumanAttitude.Combative)
					{
						if (attitude == HumanAttitude.Neutral || attitude == HumanAttitude.Fearfull)
						{
							this.Flee(attackerPosition);
							return;
						}
					}
					else
					{
						this.Flee(attackerPosition, true);
					}
					break;
			}
		}
		this.ContinueAlert();
	}

	/// <summary>
	/// Also re-aims the weapon and restarts the alert.
	/// </summary>
	public void SetInvincible(bool invincible)
	{
		this.Weapon.Aim();
		this.RestartAlert();
		this.Health.SetInvincible(invincible);
	}

	public override void OnDie(Parameters param = null)
	{
		// Ends the alert report, applies the rise rule (the death type is None without params),
		// grants DNA and records the kill. A NullReferenceException is logged, naming which
		// singletons or components were null, instead of being thrown.
		try
		{
			this.AlertReporter.ReportAlertEnd();
			DamageType deathType = DamageType.None;
			if (param != null)
				deathType = param.GetValue<DamageType>("DamageType");
			this.RiseOnDeath = this.RiseOnDeath && this.AllowRise(deathType);
			ComponentSingleton<MutationSelector>.Instance.GainDna(this.AdnGainOnDeath);
			ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition.Kill(this);       
			EndGameTarget.KillTarget();
		}
		catch (NullReferenceException)
		{
			Debug.LogError("Null ref in Human OnDie on character " + this.SharedAsset.name +
				", what's null?! AlertReporter? " + (this.AlertReporter == null).ToString() +
				"MutationSelector? " + (ComponentSingleton<MutationSelector>.Instance == null).ToString() +
				"EndGameCondition? " + (ComponentSingleton<EndGameCondition>.Instance == null).ToString() +
				"KillHumanCondition? " + (ComponentSingleton<EndGameCondition>.Instance != null && ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition == null).ToString() +
				"EndGameTarget? " + (this.EndGameTarget == null).ToString());
		}
    }

	/// <summary>
	/// When the level allows rising, any type except those listed allows it; otherwise only the
	/// listed types do. For example, Fire returns false with the setting on, and Bite returns true
	/// with it off.
	/// </summary>
	private bool AllowRise(DamageType dmgType)
	{
		if (ComponentSingleton<LevelSettings>.Instance.AllowRiseFromTheDead)
		{
			return dmgType != DamageType.Spikes && dmgType != DamageType.Fire && dmgType != DamageType.Electricity && 
				dmgType != DamageType.Laser && dmgType != DamageType.Plasma && dmgType != DamageType.Ripped &&
				dmgType != DamageType.Squashed;
		}
		return dmgType == DamageType.Contamination || dmgType == DamageType.Bite || dmgType == DamageType.Tank || 
			dmgType == DamageType.TankDash || dmgType == DamageType.Crawler || dmgType == DamageType.Spit ||
			dmgType == DamageType.Boomer;
	}

	#endregion

	#region Senses

	public override void Select()
	{

	}

	public override void DeSelect()
	{

	}
    #endregion

	#region Utils

	public override void Mutate(CharacterMutation mutation)
	{
		// The current action is dropped before the mutation applies.
		if (Mutation.CanUseMutation(mutation))
		{
			StopCurrentAction();
			Mutation.Mutate(mutation, true, true);
		}
	}

	public void OnStopperBreak()
	{
		this.HumanAnimation.PlayStopperBreak();
	}
    #endregion

    #region Reactions

    /// <summary>
    /// The stopper goes down, and a human that is not frozen is also stopped before the scared
    /// signal.
    /// </summary>
    public override void OnScared()
    {
        Stopper.SetActive(false);
        if (!Frozen)
        {
            Mover.Stop(false);
        }
        Character.Components.CharacterSignalProxy.SendScared();
    }

    /// <summary>
    /// Releases the grab and stops the human, freezing it when freeze is set, and disables Rage.
    /// </summary>
    public void OnRepulse(bool freeze)
	{
		this.Freeze(freeze);
		this.CancelGrab();
		this.Mover.Stop(false);
		this.Rage.enabled = false;
	}

	public override void OnScreamStart(Vector3 screamPosition)
	{
		if (ResistScream)
		{
			return;
		}
		// The grab, patrol, pending alert and stopper are cleared even when frozen.
		CancelGrab();
		Patroller.Interrupt();
		alertPosition = null;
		Stopper.SetActive(false);
		if (!Frozen)
		{
			// The first scream drops the target, turns senses off, enters Screamed with its timer
			// and saves the moving state. Repeated screams only restart the timer.
			if (this.State != BehaviourState.Screamed)
			{
				Weapon.RemoveTarget();
				EnableSenses(false);
				StopCurrentAction();
				this.State = BehaviourState.Screamed;
				ScreamedTimer.Start();
				SaveMovingState();
				Mover.Stop(false);

				Character.Components.CharacterSignalProxy.SendScreamed();
			}
			else
			{
				ScreamedTimer.Start();
			}
		}
	}

	public override void OnScreamEnd()
	{
		this.SetIdle();
		if (this.SensesIgnored)
		{
			this.ResumePatrol();
		}
		else
		{
			// A null source skips CanBeAlerted, so only CanReactToAlert can block this alert.
			this.Character.OnAlert(null, Vector2.zero, AlertRelayRadius);
		}
		this.EnableSenses(true);
	}

	public override void IgnoreSenses(bool ignored)
	{
		base.IgnoreSenses(ignored);
		// The alert zone is turned off while senses are ignored and back on when they are not.
		AlertZone.SetActive(!ignored);
	}

	public override void EnableSenses(bool state)
	{
		// Returns early while senses are ignored, leaving the sensors as they were.
		if (this.SensesIgnored)
		{
			return;
		}
		this.SensesEnabled = state;
		this.Climber.Enable(state);
		this.Weapon.enabled = state;
		Vision.SetActive(state);
		DangerZone.SetActive(state);
		AlertZone.SetActive(state);
	}

	public override void StopCurrentAction()
	{
		base.StopCurrentAction();
		this.State = BehaviourState.Idle;
		this.Weapon.RemoveTarget();
	}

	/// <summary>
	/// Stops every timer except FleeChangeDirection, which the reset stops separately.
	/// </summary>
	public void StopAllTimers()
	{
		this.AlertedTimer.Stop();
		this.AlertRelayTimer.Stop();
		this.IgnoreHumanAlertTimer.Stop();
		this.fleeingExplosion = false;
		this.FleeingTimer.Stop();
		this.ScaredTimer.Stop();
		this.FlipTimer.Stop();
		this.ScreamedTimer.Stop();
		this.TargetLostTimer.Stop();
	}

	/// <summary>
	/// Unregisters the human from the end condition, then restores its pooled state through
	/// ResetHumanBehaviour.
	/// </summary>
	private void OnDespawned()
	{
		ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition.Remove(this);
        this.Reset<ResetHumanBehaviour, HumanBehaviour>(this);
	}

	public override IResetComponent<BaseComponent> Save()
	{
		var resetHumanBehaviour = new ResetHumanBehaviour();
		resetHumanBehaviour.Save(this);
		return resetHumanBehaviour;
	}

	/// <summary>
	/// Save stores only the base character state; Reset then rebuilds the human-specific fields by
	/// hand.
	/// </summary>
	protected class ResetHumanBehaviour : ResetCharacterBehaviour, IResetComponent<HumanBehaviour>
	{
		public void Save(HumanBehaviour component)
		{
			base.Save(component);
		}

		/// <summary>
		/// Stops coroutines, the moving attack, aiming and timers, and clears grab, danger, alert
		/// and damage bookkeeping. It re-enables senses, selection, capsule, reporter and
		/// animation, and removes VIP status.
		/// </summary>
		public void Reset(HumanBehaviour component)
		{
			base.Reset(component);
			component.StopAllCoroutines();
			component.StopMovingAttack();
			component.VisionCone.ResetDeviatonAngle();
			component.VisionCone.ResetDirection();
			component.previousDeviationAngle = 0f;
			component.StopAimTweens();
			component.InvertRiseDirection = false;
			component.SetScaredOnAlert = false;
			component.WasMoving = false;
			component.IsGrabbed = false;
			component.cornered = false;
			component.RandomFlipSeed = 0;
			component.StopAllTimers();
			component.FleeChangeDirection.Stop();
			component.previousDanger = null;
			component.alertPosition = null;
			component.alerter = null;
			component.EnableSenses(true);
			component.EnableSelection(true);
			component.AlertReporter.IsActive = true;
			component.Capsule.enabled = true;
			component.enabled = true;
			component.HumanAnimation.SetActive(true);
			component.IsVip = false;
			component.Tags.RemoveTags(Tag.Vip);
			component.lastDamages = null;
		}
	}
	#endregion
	#endregion
}
