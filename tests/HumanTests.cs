/*
 * Xunit tests of human behaviour in a level built by HumanScene, holding three humans (gunner,
 * neutral and fearful) and two attackers (a zombie and a crawler). The tests feed vision enter and
 * exit, animation events, damage, alerts and screams, and advance time with Engine.Frame and
 * Engine.Frames. They then check the state machine, movement, weapon and level-wide records: alert
 * and scare signals, DNA, the kill condition and the alert sound.
 */
using UnityEngine;
using Xunit;

public class HumanTests
{
	private readonly HumanLevel level;
	private readonly HumanBehaviour gunner, neutral, fearful;

	public HumanTests()
	{
		Host.Begin("test");
		level = HumanScene.Build();
		gunner = level.Gunner;
		neutral = level.Neutral;
		fearful = level.Fearful;
	}

	/// <summary>
	/// The kill condition of the level's end-game singleton, which holds the humans still in the
	/// level and those killed.
	/// </summary>
	private static KillHumanCondition Kills
	{
		get { return ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition; }
	}

	[Fact]
	public void SeenZombieStartsAlertRelayedToNearHuman()
	{
		// Seeing the zombie starts the gunner's alert and reports it. Spread relays the alert to
		// the neutral but leaves the fearful idle, and the HandleAlert event then moves the gunner
		// to Alerted at run speed.
		HumanScene.Enter(gunner.Vision, level.Zombie);
		Assert.Equal(BehaviourState.StartAlert, gunner.State);
		Assert.True(gunner.AlertReporter.Reported);
		Assert.Equal(1, level.Signals.Alerted);
		HumanScene.Spread(level);
		Assert.Equal(BehaviourState.StartAlert, neutral.State);
		Assert.Equal(BehaviourState.Idle, fearful.State);
		HumanScene.Event(gunner, "HandleAlert");
		Assert.Equal(BehaviourState.Alerted, gunner.State);
		Assert.Equal(MoveSpeed.Run, gunner.Mover.CurrentSpeed);
	}

	[Fact]
	public void GunnerShootsZombieAndReloads()
	{
		HumanScene.Alert(gunner, level.Zombie);
		// Moved to x 3 after being alerted, so that on seeing the zombie it attacks and stops.
		gunner.transform.position = new Vector3(3, 0);
		HumanScene.Enter(gunner.Vision, level.Zombie);
		Assert.Equal(BehaviourState.Attacking, gunner.State);
		Assert.True(gunner.Stopper.enabled);
		// Two shots, each after a frame, leave the zombie at health 1 and the weapon reloading;
		// 1.1 seconds later it is firing again.
		for (int shot = 0; shot < 2; shot++)
		{
			Engine.Frame();
			HumanScene.Shoot(gunner);
		}
		Assert.Equal(1f, level.Zombie.GetComponent<Health>().Value);
		Assert.Equal(WeaponState.Reloading, gunner.Weapon.State);
		Engine.Frames(1.1f);
		Assert.Equal(WeaponState.Firing, gunner.Weapon.State);
	}

	[Fact]
	public void AlertEndsIntoIdleWalkingAndIgnoringHumans()
	{
		HumanScene.Alert(gunner, level.Zombie);
		// Stopped so that only the alert's own timing runs. After 5.3 seconds AlertEnd is playing,
		// and its event returns the gunner to idle walking, withdraws its report and starts the
		// timer for ignoring human alerts.
		gunner.Mover.Stop(false);
		Engine.Frames(5.3f);
		Assert.Equal("AlertEnd", gunner.HumanAnimation.State);
		HumanScene.Event(gunner, "OnAlertEnd");
		Assert.Equal(BehaviourState.Idle, gunner.State);
		Assert.Equal(MoveSpeed.Walk, gunner.Mover.CurrentSpeed);
		Assert.False(gunner.AlertReporter.Reported);
		Assert.True(gunner.IgnoreHumanAlertTimer.Started);
	}

	[Fact]
	public void BiteAttacksThenDeathGivesDnaAndCountsKill()
	{
		// A first bite puts the gunner in Attacked, then in Alerted once OnDamageEnd fires. A
		// second, larger bite kills it, giving DNA 10, listing it as killed and marking its
		// end-game target.
		gunner.Health.Damage(1, level.Zombie.transform, DamageType.Bite);
		Assert.Equal(BehaviourState.Attacked, gunner.State);
		HumanScene.Event(gunner, "OnDamageEnd");
		Assert.Equal(BehaviourState.Alerted, gunner.State);
		gunner.Health.Damage(5, level.Zombie.transform, DamageType.Bite);
		Assert.Equal(10, ComponentSingleton<MutationSelector>.Instance.Dna);
		Assert.Equal(new[] { gunner }, Kills.Killed);
		Assert.True(gunner.EndGameTarget.Killed);
	}

	[Fact]
	public void ScreamStunsThenAlertsInPlace()
	{
		// A scream stuns the gunner and turns off its vision. After 1.1 seconds ScreamEnd plays,
		// and its event gives StartAlert with vision back on.
		gunner.OnScreamStart(level.Zombie.transform.position);
		Assert.Equal(BehaviourState.Screamed, gunner.State);
		Assert.False(gunner.Vision.enabled);
		Engine.Frames(1.1f);
		Assert.Equal("ScreamEnd", gunner.HumanAnimation.State);
		HumanScene.Event(gunner, "OnScreamEnd");
		Assert.Equal(BehaviourState.StartAlert, gunner.State);
		Assert.True(gunner.Vision.enabled);
	}

	[Fact]
	public void SetActiveLeavesAndRejoinsTheLevel()
	{
		// Deactivating removes the neutral from the kill condition's humans, from 3 down to 2, and
		// turns off its capsule, selection and senses. Reactivating restores all of them.
		neutral.SetActive(false);
		Assert.Equal(2, Kills.Humans.Count);
		Assert.False(neutral.Capsule.enabled || neutral.Selectable || neutral.SensesEnabled);
		neutral.SetActive(true);
		Assert.Equal(3, Kills.Humans.Count);
		Assert.True(neutral.Capsule.enabled && neutral.Selectable && neutral.SensesEnabled);
	}

	[Fact]
	public void AimTowardTweensVisionAndStopAimingResetsIt()
	{
		gunner.VisionFollowTarget = true;
		// Aims 30 degrees with VisionFollowTarget set, and the cone's deviation reaches 30, to
		// three decimals, after a second. StopAiming brings it back to 0 within half a second and
		// leaves the gunner idle.
		gunner.AimToward(30, false, 1, true, false, false, default(Utils.Range), 0, true);
		Engine.Frames(1f);
		Assert.Equal(30f, gunner.VisionCone.DeviationAngle, 3);
		gunner.StopAiming(true, true);
		Engine.Frames(0.5f);
		Assert.Equal(0f, gunner.VisionCone.DeviationAngle);
		Assert.Equal(BehaviourState.Idle, gunner.State);
	}

	/// <summary>
	/// Fire damage stops a human rising even when the level allows it, and Spit damage makes it
	/// rise even when the level does not; with no damage type the level setting decides.
	/// </summary>
	[Theory]
	[InlineData(true, DamageType.Fire, false)]
	[InlineData(true, DamageType.None, true)]
	[InlineData(false, DamageType.None, false)]
	[InlineData(false, DamageType.Spit, true)]
	public void RiseOnDeathFollowsLevelSetting(bool allowRise, DamageType damageType, bool rises)
	{
		ComponentSingleton<LevelSettings>.Instance.AllowRiseFromTheDead = allowRise;
		neutral.Health.Damage(5, level.Zombie.transform, damageType);
		Assert.Equal(rises, neutral.RiseOnDeath);
	}

	[Fact]
	public void CanBeAlertedRefusesOwnObjectSneakyBehindAndIgnoredHumans()
	{
		// Three alerts are refused: from the human's own object, from the crawler tagged Sneaky,
		// and from the neutral while the ignore timer runs. The zombie is then accepted, which
		// shows the gunner can still be alerted.
		neutral.OnAlert(neutral.gameObject);
		level.Crawler.GetTags().AddTags(Tag.Sneaky);
		gunner.OnAlert(level.Crawler);
		gunner.IgnoreHumanAlertTimer.Start(5);
		gunner.OnAlert(neutral.gameObject);
		Assert.Equal(BehaviourState.Idle, neutral.State);
		Assert.Equal(BehaviourState.Idle, gunner.State);
		gunner.OnAlert(level.Zombie);
		Assert.Equal(BehaviourState.StartAlert, gunner.State);
	}

	[Fact]
	public void CorneredFearfulGetsScaredThenAlerted()
	{
		// The fearful human flees the crawler it sees. Getting stuck turns that into Scared and
		// sends one scare signal, and 2.1 seconds later it is Alerted.
		HumanScene.Alert(fearful, level.Crawler);
		HumanScene.Enter(fearful.Vision, level.Crawler);
		Assert.Equal(BehaviourState.Fleeing, fearful.State);
		fearful.OnStuck();
		Assert.Equal(BehaviourState.Scared, fearful.State);
		Assert.Equal(1, level.Signals.Scared);
		Engine.Frames(2.1f);
		Assert.Equal(BehaviourState.Alerted, fearful.State);
	}

	[Fact]
	public void GrabIsReleasedWhenAssailantTargetsAnother()
	{
		var crawler = level.Crawler.GetComponent<Attacker>();
		// The crawler must target the fearful human for the grab to hold. Once it targets the
		// neutral, a frame later the grab and the ignore flag are gone and the human is alerted.
		crawler.Target = fearful.transform;
		fearful.OnGrabbed(level.Crawler.transform);
		Engine.Frame();
		Assert.True(fearful.IsGrabbed && fearful.IsIgnoredByAttacker);
		Assert.Equal(BehaviourState.Attacked, fearful.State);
		crawler.Target = neutral.transform;
		Engine.Frame();
		Assert.False(fearful.IsGrabbed || fearful.IsIgnoredByAttacker);
		Assert.Equal(BehaviourState.Alerted, fearful.State);
	}

	[Fact]
	public void DespawnResetsHuman()
	{
		// A VIP flag applied through OnGameObjectDeserialized, plus an alert, must both be undone
		// by despawning, which also drops the neutral from the humans list.
		neutral.IsVip = true;
		neutral.OnGameObjectDeserialized();
		HumanScene.Alert(neutral, level.Crawler);
		ComponentSingleton<GamePoolManager>.Instance.Despawn(neutral.transform);
		Assert.Equal(BehaviourState.Idle, neutral.State);
		Assert.False(neutral.IsVip || neutral.gameObject.HasAnyTags(Tag.Vip) || neutral.AlertedTimer.Started);
		Assert.Equal(2, Kills.Humans.Count);
	}

	/// <summary>
	/// Loses sight of the zombie after one or two shots. The loop starts at 1, so shots = 1 adds no
	/// shot after ShootAtZombie and shots = 2 adds one. The gunner is Alerted 1.1 seconds later,
	/// and the alert ends after 5.1 seconds more.
	/// </summary>
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void TargetLostWhileAttackingEndsTheAlert(int shots)
	{
		HumanScene.ShootAtZombie(level);
		for (int shot = 1; shot < shots; shot++)
		{
			Engine.Frame();
			HumanScene.Shoot(gunner);
		}
		HumanScene.Exit(gunner.Vision, level.Zombie);
		Engine.Frames(1.1f);
		Assert.Equal(BehaviourState.Alerted, gunner.State);
		Engine.Frames(5.1f);
		Assert.Equal("AlertEnd", gunner.HumanAnimation.State);
	}

	[Fact]
	public void DeadHumanStopsActingUntilRespawned()
	{
		HumanScene.Alert(neutral, level.Crawler);
		HumanScene.Enter(neutral.Vision, level.Crawler);
		// A dead human's weapon does not fire. After a despawn and a spawn from the neutral's
		// prefab, the neutral is checked to be unfrozen, and killing it again freezes it.
		neutral.Health.Kill(level.Crawler.transform, DamageType.Bite);
		Engine.Frame();
		Assert.NotEqual(WeaponState.Firing, neutral.Weapon.State);
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		pool.Despawn(neutral.transform);
		pool.Spawn(level.NeutralPrefab, null, Vector3.zero);
		Assert.False(neutral.Frozen);
		neutral.Health.Kill(level.Crawler.transform, DamageType.Bite);
		Assert.True(neutral.Frozen);
		// A dead gunner ignores an alert and stays idle.
		gunner.Health.Kill(level.Crawler.transform, DamageType.Bite);
		gunner.OnAlert(neutral.gameObject, neutral.transform.position, 5f);
		Assert.Equal(BehaviourState.Idle, gunner.State);
	}

	[Fact]
	public void LevelAlertStaysOnWhileAnyHumanReports()
	{
		var sound = ComponentSingleton<GameSoundManager>.Instance;
		// Both humans report. Ending the gunner's alert keeps the alert sound at 1 while the
		// neutral still reports, and despawning the neutral brings it to 0.
		HumanScene.Enter(gunner.Vision, level.Zombie);
		HumanScene.Enter(neutral.Vision, level.Crawler);
		HumanScene.Event(gunner, "OnAlertEnd");
		Assert.Equal(1f, sound.Alert);
		ComponentSingleton<GamePoolManager>.Instance.Despawn(neutral.transform);
		Assert.Equal(0f, sound.Alert);
	}
}
