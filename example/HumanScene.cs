/*
 * Builds a small level of three humans and two zombies, then runs ten scenarios. Each scenario
 * runs on a cleared engine and a fresh level, sends the humans the messages that triggers,
 * animation events and other characters would send, and prints their states. Humans are made as
 * prefabs with all their components and spawned through the pool, so despawning and respawning the
 * same instance can be checked. Every human's signal proxy points at one SignalLog, which counts
 * the signals; Blast marks the explosion prefab so its spawned copy can be found; HumanLevel holds
 * the references the scenarios share.
 */
using Framework.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SignalLog : MonoBehaviour
{
	/// <summary>
	/// Totals across all humans, since every proxy targets this one log.
	/// </summary>
	public int Alerted, Scared, Screamed;

	private void OnAlerted() { Alerted++; }
	private void OnScared() { Scared++; }
	private void OnScreamed() { Screamed++; }
}

/// <summary>
/// An empty marker added to the explosion prefab, so Death can find the spawned explosion with
/// FindObjectOfType.
/// </summary>
public class Blast : MonoBehaviour
{
}

public class HumanLevel
{
	public HumanBehaviour Gunner, Neutral, Fearful;
	public GameObject Zombie, Crawler;
	public SignalLog Signals;
	public CharacterMutation Armor;
	/// <summary>
	/// Kept so Life and Dead can spawn the neutral again and check whether the pool returns the
	/// same instance.
	/// </summary>
	public Transform NeutralPrefab;

	public HumanBehaviour[] Humans
	{
		// A new array on each read, in the order Gunner, Neutral, Fearful; Spread visits the
		// humans in this order.
		get { return new[] { Gunner, Neutral, Fearful }; }
	}
}

public static class HumanScene
{
	// Gunner (combative, 2 shots, walks on start) at 0 facing right, neutral (1 shot) at -3 facing left,
	// fearful (unarmed, grabbed on attack) at -8 facing right; zombie at 5, crawler at -11.
	public static HumanLevel Build()
	{
		var level = new HumanLevel { Armor = new CharacterMutation { name = "armor" } };
		// Caps DNA at 100 for the DNA values Death prints.
		ComponentSingleton<MutationSelector>.Instance.DnaMax = 100;
		level.Signals = new GameObject("signals").AddComponent<SignalLog>();
		var explosion = Engine.Prefab("explosion");
		explosion.AddComponent<Blast>();
		var explosionAsset = new GameObjectAsset();
		Host.Set(explosionAsset, "prefab", explosion);
		// Vision angles run from -45 to 45; the single explosion asset holds the prefab marked
		// with Blast.
		var asset = new HumanAsset { name = "human", VisionAngleRange = new Utils.Range { MinValue = -45, MaxValue = 45 }, ExplosionAssets = new[] { explosionAsset } };
		// Both alerter prefabs are shared by all three humans.
		var oneshot = Alerter("oneshotAlerter");
		var continuous = Alerter("continuousAlerter");
		// Closes over level, asset and both alerters, so each call only gives the human's role,
		// magazine and facing.
		Func<string, HumanAttitude, int, bool, Transform> prefab = (name, attitude, magazine, left) =>
			HumanPrefab(level, asset, name, attitude, magazine, left, oneshot, continuous);
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		var gunnerPrefab = prefab("gunner", HumanAttitude.Combative, 2, false);
		gunnerPrefab.GetComponent<Mover>().MoveOnStart = true;
		level.NeutralPrefab = prefab("neutral", HumanAttitude.Neutral, 1, true);
		var fearfulPrefab = prefab("fearful", HumanAttitude.Fearfull, 0, false);
		fearfulPrefab.GetComponent<HumanBehaviour>().GrabbedOnAttacked = true;
		// Spawned through the pool rather than made directly, so the pool's despawn and respawn
		// apply to them.
		level.Gunner = pool.Spawn(gunnerPrefab, null, Vector3.zero).GetComponent<HumanBehaviour>();
		level.Neutral = pool.Spawn(level.NeutralPrefab, null, new Vector3(-3, 0)).GetComponent<HumanBehaviour>();
		level.Fearful = pool.Spawn(fearfulPrefab, null, new Vector3(-8, 0)).GetComponent<HumanBehaviour>();
		level.Zombie = Zombie("zombie", 5);
		level.Crawler = Zombie("crawler", -11);
		// One frame lets the spawned objects run their startup before a scenario begins.
		Engine.Frame();
		return level;
	}

	private static Transform HumanPrefab(HumanLevel level, HumanAsset asset, string name, HumanAttitude attitude, int magazine, bool left, Transform oneshot, Transform continuous)
	{
		var human = Engine.Prefab(name);
		// A 180-degree turn about y makes the human face left.
		human.transform.localRotation = Quaternion.Euler(0, left ? 180 : 0, 0);
		Host.Add<Health>(human, "health", 3f);
		Host.Add<Tags>(human);
		human.AddComponent<Rigidbody2D>();
		human.AddComponent<BoxCollider2D>();
		human.AddComponent<Mover>();
		human.AddComponent<Attacker>();
		// A 1-second reload; Fight waits that long after it sees the Reloading state.
		Host.Add<Weapon>(human, "magazine", magazine, "reloadTimer", new Timer { Duration = 1 });
		human.AddComponent<Climber>();
		human.AddComponent<VisionCone>();
		Host.Add<Capsule>(human, "center", new Vector3(0, 1));
		human.AddComponent<Rage>();
		// Only armor is allowed, so Powers can try wings, which is not in the list, and armor,
		// which is.
		Host.Add<Mutation>(human, "allowed", new List<CharacterMutation> { level.Armor });
		human.AddComponent<EndGameTarget>();
		Host.Add<AssetInstance>(human, "Asset", asset);
		// The stopper starts disabled; Fight prints whether it is on once the zombie is 2 away.
		Host.Add<Stopper>(human, "enabled", false);
		human.AddComponent<Patroller>();
		human.AddComponent<Interact>();
		human.AddComponent<AlertReporter>();
		human.AddComponent<PhysicObjectThrower>();
		var proxy = human.AddComponent<CharacterSignalProxy>();
		// Replaces each signal's receiver list with one receiver, so the signal calls the
		// SignalLog method of the same name.
		foreach (var signal in new[] { "OnAlerted", "OnScared", "OnScreamed" })
		{
			Host.Set(Host.Get<SignalSender>(proxy, signal), "receivers", new List<SignalSender.Receiver> { new SignalSender.Receiver { Target = level.Signals.gameObject, Method = signal } });
		}
		// The animator sits on a child named Effect, and Aiming reads that child's rotation.
		Host.Add<HumanAnimationController>(human, "EffectAnimator", Child(human, "Effect").AddComponent<Animator>());
		// Each sense is a child trigger that names the messages it sends on enter and exit; only
		// vision gets an exit message, which Lost uses when the zombie leaves.
		Host.Add<Character>(human, "alertZone", Sense(human, "AlertZone", "OnAlert", null));
		// Timers: alerted 5 s, target lost 1 s, scared 2 s, screamed 1 s, fleeing 2 s, and a
		// random flip every 1 to 2 s. The scenarios wait these plus 0.1 s, e.g. 1.1 s for
		// TargetLostTimer, so each wait passes the timer's end.
		Host.Add<HumanBehaviour>(human, "vision", Sense(human, "Vision", "OnVision", "OnVisionLost"), "dangerZone", Sense(human, "DangerZone", "OnDanger", null),
			"Attitude", attitude, "oneshotAlerter", oneshot, "continuousAlerter", continuous, "AlertRelayRatio", 0.75f,
			"AlertedTimer", new Timer { Duration = 5 }, "TargetLostTimer", new Timer { Duration = 1 }, "ScaredTimer", new Timer { Duration = 2 },
			"ScreamedTimer", new Timer { Duration = 1 }, "FleeingTimer", new Timer { Duration = 2 }, "FlipTimeRange", new Utils.Range { MinValue = 1, MaxValue = 2 });
		return human.transform;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		var child = Engine.Prefab(name);
		child.transform.SetParent(parent.transform);
		return child;
	}

	private static Trigger Sense(GameObject human, string name, string onEnter, string onExit)
	{
		var sense = Child(human, name);
		sense.AddComponent<BoxCollider2D>();
		// A null onExit leaves that sense without an exit message.
		return Host.Add<Trigger>(sense, "onEnter", onEnter, "onExit", onExit);
	}

	private static Transform Alerter(string name)
	{
		var alerter = Engine.Prefab(name);
		alerter.AddComponent<AlertEffect>();
		alerter.AddComponent<BoxCollider2D>();
		return alerter.transform;
	}

	private static GameObject Zombie(string name, float x)
	{
		// A plain object rather than a pooled prefab, placed at x with the Zombie tag and a
		// collider so it can enter the humans' triggers.
		var zombie = new GameObject(name);
		zombie.transform.position = new Vector3(x, 0);
		Host.Add<Tags>(zombie, "tags", Tag.Zombie);
		Host.Add<Health>(zombie, "health", 3f);
		zombie.AddComponent<Rigidbody2D>();
		zombie.AddComponent<BoxCollider2D>();
		zombie.AddComponent<Attacker>();
		Host.Add<Capsule>(zombie, "center", new Vector3(0, 1));
		zombie.AddComponent<Character>();
		return zombie;
	}

	// What the engine does: a collider entering a sense's trigger.
	public static void Enter(Trigger sense, GameObject other)
	{
		// The other object needs a Collider2D, because the trigger message carries it.
		sense.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
	}

	public static void Exit(Trigger sense, GameObject other)
	{
		sense.SendMessage("OnTriggerExit2D", other.GetComponent<Collider2D>());
	}

	// The alerters spread: each reaches the alert zones within its radius; a one-shot alerter then ends.
	public static void Spread(HumanLevel level)
	{
		foreach (var from in level.Humans)
		{
			// Only active alerters spread. Each human's alerters are gathered when the outer loop
			// reaches that human, so alerters that appear under a later human during an earlier
			// pass are spread in the same call.
			foreach (var alert in from.AlertZone.gameObject.GetComponentsInChildren<AlertEffect>().Where(a => a.gameObject.activeSelf))
			{
				// Reach is measured from the alerter to each other human, e.g. an alerter at x 0
				// reaches the neutral at -3 with a radius of 3 or more, and the fearful at -8 only
				// with 8 or more.
				foreach (var to in level.Humans.Where(h => h != from && Vector3.Distance(h.transform.position, alert.transform.position) <= alert.AlertRadius))
				{
					Host.Print("{0}'s alerter (radius {1}) reaches {2}", from.gameObject.name, alert.AlertRadius, to.gameObject.name);
					// The alerter enters the other human's alert zone as a trigger would.
					Enter(to.AlertZone, alert.gameObject);
				}
				// A relaying human's alerter stays for later passes; every other alerter is
				// returned to the pool after this one.
				if (!from.RelayAlertOverTime)
				{
					ComponentSingleton<GamePoolManager>.Instance.Despawn(alert.transform);
				}
			}
		}
	}

	public static void Event(HumanBehaviour human, string name)
	{
		// Sends the message by name, as an animation event would.
		human.gameObject.SendMessage(name);
	}

	private static void Show(string when, params HumanBehaviour[] humans)
	{
		foreach (var h in humans)
		{
			Host.Print("{0} {1}: {2}, facing {3}, speed {4}, animation {5}, target {6}", when, h.gameObject.name, h.State, h.Mover.Orientation, h.Mover.CurrentSpeed,
				h.HumanAnimation.State ?? "-", h.Attacker.Target == null ? "-" : h.Attacker.Target.gameObject.name);
		}
	}

	public static void Play(string[] args)
	{
		// Begin clears the engine and each scenario builds its own level, so no scenario sees
		// another's objects.
		foreach (var job in new Action[] { Notice, Fight, Lifecycle, Death, Powers, Life, Aiming, Lost, Dead, Fall })
		{
			Host.Begin("human: " + job.Method.Name);
			job();
		}
	}

	private static void Notice()
	{
		var level = Build();
		Enter(level.Gunner.Vision, level.Zombie);
		Show("zombie seen:", level.Gunner);
		Host.Print("alert reported {0}, sound alert {1}, Alerted signals {2}", level.Gunner.AlertReporter.Reported, ComponentSingleton<GameSoundManager>.Instance.Alert, level.Signals.Alerted);
		Spread(level);
		// The second pass finds only alerters still active after the first, since the one-shot
		// ones were despawned.
		Spread(level);
		level.Fearful.RelayAlertOverTime = true;
		Enter(level.Fearful.DangerZone, level.Crawler);
		Show("crawler in danger zone:", level.Fearful);
		Spread(level);
		// Captured now so its activity can be checked after 2.1 s of frames.
		var continuous = level.Fearful.AlertZone.gameObject.GetComponentInChildren<AlertEffect>();
		Engine.Frames(2.1f);
		Host.Print("fearful relays over time: its alerter despawned after 2s {0}", !continuous.gameObject.activeSelf);
		foreach (var human in level.Humans)
		{
			Event(human, "HandleAlert");
		}
		Show("HandleAlert:", level.Humans);
		Host.Print("Alerted signals {0}", level.Signals.Alerted);
	}

	public static void Alert(HumanBehaviour human, GameObject zombie)
	{
		Enter(human.Vision, zombie);
		// Alerting is the zombie entering the vision followed by the HandleAlert event.
		Event(human, "HandleAlert");
	}

	public static void Shoot(HumanBehaviour human)
	{
		// The three attack events, sent in this order.
		foreach (var name in new[] { "OnAttack", "OnAttackHit", "OnAttackStop" })
		{
			Event(human, name);
		}
	}

	private static void Fight()
	{
		var level = Build();
		HumanBehaviour gunner = level.Gunner, neutral = level.Neutral, fearful = level.Fearful;
		var zombieHealth = level.Zombie.GetComponent<Health>();
		Alert(gunner, level.Zombie);
		// A second vision entry at distance 5, now that the gunner is alerted.
		Enter(gunner.Vision, level.Zombie);
		Show("zombie 5 away:", gunner);
		// Moving the gunner to x 3 puts the zombie at 5 two units away.
		gunner.transform.position = new Vector3(3, 0);
		Enter(gunner.Vision, level.Zombie);
		Show("zombie 2 away:", gunner);
		Host.Print("stopper on {0}", gunner.Stopper.enabled);
		// Three shots against a 2-round magazine. A frame runs before each shot, the weapon state
		// is read before firing, and after a reload the loop waits the 1-second reload timer.
		for (int shot = 1; shot <= 3; shot++)
		{
			Engine.Frame();
			var firing = gunner.Weapon.State;
			Shoot(gunner);
			Host.Print("shot {0}: weapon {1} then {2}, attacker {3}, zombie health {4}", shot, firing, gunner.Weapon.State, gunner.Attacker.State, zombieHealth.Value);
			if (gunner.Weapon.State == WeaponState.Reloading)
			{
				Engine.Frames(1f);
				Host.Print("reloaded: weapon {0}", gunner.Weapon.State);
			}
		}
		Alert(neutral, level.Crawler);
		Enter(neutral.Vision, level.Crawler);
		Show("crawler seen:", neutral);
		Alert(fearful, level.Crawler);
		Enter(fearful.Vision, level.Crawler);
		Show("crawler seen:", fearful);
		fearful.OnStuck();
		Show("meets a wall:", fearful);
		// cornered is a private field, read by name.
		Host.Print("cornered {0}, Scared signals {1}", Host.Get<bool>(fearful, "cornered"), level.Signals.Scared);
	}

	private static void Lifecycle()
	{
		var level = Build();
		HumanBehaviour gunner = level.Gunner, neutral = level.Neutral, fearful = level.Fearful;
		neutral.RandomFlip = true;
		// A fixed seed gives the same flip delays on every run.
		neutral.RandomFlipSeed = 7;
		var flips = new List<string>();
		// Four seconds of frames, recording each started flip's delay and facing and skipping an
		// entry equal to the last one, so each delay is listed once.
		for (float end = Time.time + 4; Time.time < end; Engine.Frame())
		{
			var flip = neutral.FlipTimer.Duration.ToString("0.00") + " (facing " + neutral.Mover.Orientation + ")";
			if (neutral.FlipTimer.Started && (flips.Count == 0 || flips.Last() != flip))
			{
				flips.Add(flip);
			}
		}
		Host.Print("neutral, idle with RandomFlip, seed 7: flip delays {0}, animation {1}", string.Join(", ", flips), neutral.HumanAnimation.State);
		Alert(gunner, level.Zombie);
		Enter(gunner.Vision, level.Zombie);
		// 0.2 s, then 1.1 s past the 1-second TargetLostTimer, then 5.1 s past the 5-second
		// AlertedTimer.
		Engine.Frames(0.2f);
		Show("zombie out of sight:", gunner);
		Engine.Frames(1.1f);
		Show("after TargetLostTimer:", gunner);
		Engine.Frames(5.1f);
		Show("after AlertedTimer:", gunner);
		Event(gunner, "OnAlertEnd");
		Show("OnAlertEnd:", gunner);
		Host.Print("alert reported {0}, ignoring human alerts {1}", gunner.AlertReporter.Reported, gunner.IgnoreHumanAlertTimer.Started);
		// The same crawler entry is sent twice, once while idle and once after HandleAlert, to
		// compare the two reactions.
		Enter(neutral.DangerZone, level.Crawler);
		Show("OnDanger when idle:", neutral);
		Event(neutral, "HandleAlert");
		Enter(neutral.DangerZone, level.Crawler);
		Show("OnDanger when alerted:", neutral);
		// Scared on alert, followed by 2.1 s to pass the 2-second ScaredTimer.
		fearful.SetScaredOnAlert = true;
		Enter(fearful.DangerZone, level.Crawler);
		Show("OnDanger, scared on alert:", fearful);
		Engine.Frames(2.1f);
		Show("after ScaredTimer:", fearful);
	}

	private static void Death()
	{
		var level = Build();
		HumanBehaviour gunner = level.Gunner, neutral = level.Neutral, fearful = level.Fearful;
		var kills = ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition;
		// One point against health 3 leaves the human alive so the damage reaction shows;
		// OnDamageEnd is then sent as its end event.
		gunner.Health.Damage(1, level.Zombie.transform, DamageType.Bite);
		Show("bitten:", gunner);
		Event(gunner, "OnDamageEnd");
		Show("OnDamageEnd:", gunner);
		neutral.Health.Damage(1, level.Zombie.transform, DamageType.Fire);
		Show("burnt:", neutral);
		fearful.Health.Damage(1, level.Crawler.transform, DamageType.Explosion);
		Show("blasted:", fearful);
		// The fearful's second hit in a row: 3 - 1 - 1 leaves it at 1.
		fearful.Health.Damage(1, level.Crawler.transform, DamageType.Contamination);
		Show("contaminated:", fearful);
		Event(fearful, "OnDamageEnd");
		Show("OnDamageEnd:", fearful);
		foreach (var death in new[] { DamageType.Bite, DamageType.Fire })
		{
			var human = death == DamageType.Bite ? gunner : neutral;
			// 10 points against health of at most 3 kills outright; the bite goes to the gunner
			// and the fire to the neutral.
			human.Health.Damage(10, level.Zombie.transform, death);
			Host.Print("{0} killed by {1}: health {2}, RiseOnDeath {3}, end-game target killed {4}, DNA {5}, humans {6}, killed {7}, alert reported {8}", human.gameObject.name, death,
				human.Health.Value, human.RiseOnDeath, human.EndGameTarget.Killed, ComponentSingleton<MutationSelector>.Instance.Dna, kills.Humans.Count, kills.Killed.Count, human.AlertReporter.Reported);
		}
		// The explosion prefab carries Blast, so its spawned copy is found on the next line.
		fearful.Explode(0);
		var blast = UnityEngine.Object.FindObjectOfType<Blast>();
		Host.Print("fearful explodes: explosion at {0}, invincible kill: health {1}, RiseOnDeath {2}, DNA {3}, killed {4}", blast.transform.position, fearful.Health.Value,
			fearful.RiseOnDeath, ComponentSingleton<MutationSelector>.Instance.Dna, kills.Killed.Count);
	}

	private static void Powers()
	{
		var level = Build();
		HumanBehaviour gunner = level.Gunner, neutral = level.Neutral, fearful = level.Fearful;
		// A scream from the zombie's position; the 1.1 s that follows passes the 1-second
		// ScreamedTimer.
		gunner.OnScreamStart(level.Zombie.transform.position);
		Show("scream:", gunner);
		Host.Print("senses {0}, vision on {1}, was moving {2}, Screamed signals {3}", gunner.SensesEnabled, gunner.Vision.enabled, gunner.WasMoving, level.Signals.Screamed);
		Engine.Frames(1.1f);
		Show("after ScreamedTimer:", gunner);
		Event(gunner, "OnScreamEnd");
		Show("OnScreamEnd:", gunner);
		Host.Print("senses {0}, vision on {1}", gunner.SensesEnabled, gunner.Vision.enabled);
		neutral.ResistScream = true;
		neutral.OnScreamStart(level.Zombie.transform.position);
		Show("scream resisted:", neutral);
		var crawler = level.Crawler.GetComponent<Attacker>();
		// The crawler targets the fearful before the grab, then switches to the neutral to see
		// whether the grab holds.
		crawler.Target = fearful.transform;
		fearful.OnGrabbed(level.Crawler.transform);
		Engine.Frame();
		Show("grabbed:", fearful);
		Host.Print("grabbed {0}, ignored by attackers {1}", fearful.IsGrabbed, fearful.IsIgnoredByAttacker);
		crawler.Target = neutral.transform;
		Engine.Frame();
		Show("crawler targets the neutral:", fearful);
		Host.Print("grabbed {0}, ignored by attackers {1}", fearful.IsGrabbed, fearful.IsIgnoredByAttacker);
		neutral.OnRepulse(true);
		Host.Print("neutral repulsed: frozen {0}, rage on {1}", neutral.Frozen, neutral.Rage.enabled);
		// wings is not in the allowed list and armor is; Mutation.Current shows which mutation
		// took effect.
		foreach (var mutation in new[] { new CharacterMutation { name = "wings" }, level.Armor })
		{
			gunner.Mutate(mutation);
			Host.Print("gunner mutates into {0}: mutation {1}", mutation.name, gunner.Mutation.Current == null ? "none" : gunner.Mutation.Current.name);
		}
	}

	private static void Life()
	{
		var level = Build();
		var neutral = level.Neutral;
		var kills = ComponentSingleton<EndGameCondition>.Instance.KillHumanCondition;
		// Rebuilt on each call, so it prints the neutral's current values, including the human
		// count and the Vip tag.
		Action<string> show = when => Host.Print("{0}: humans {1}, frozen {2}, enabled {3}, senses {4}, selectable {5}, capsule {6}, animation on {7}, state {8}, Vip {9}",
			when, kills.Humans.Count, neutral.Frozen, neutral.enabled, neutral.SensesEnabled, neutral.Selectable, neutral.Capsule.enabled, neutral.HumanAnimation.enabled,
			neutral.State, neutral.gameObject.HasAnyTags(Tag.Vip));
		show("spawned");
		neutral.SetActive(false);
		show("SetActive(false)");
		neutral.SetActive(true);
		show("SetActive(true)");
		neutral.IsVip = true;
		// OnGameObjectDeserialized is called after setting IsVip, as it would be after loading.
		neutral.OnGameObjectDeserialized();
		Alert(neutral, level.Crawler);
		show("Vip, alerted");
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		// Despawns the alerted VIP, then spawns the same prefab again to see whether the pool
		// returns the same instance and what it kept.
		pool.Despawn(neutral.transform);
		show("despawned");
		Host.Print("after reset: IsVip {0}, alerted timer {1}", neutral.IsVip, neutral.AlertedTimer.Started);
		Host.Print("respawned: same human {0}", pool.Spawn(level.NeutralPrefab, null, new Vector3(-3, 0)) == neutral.transform);
		show("respawned");
		// Counts the alerters still under the respawned human and reads the level-wide alert.
		Host.Print("alerters left under it {0}, level alert {1}", neutral.AlertZone.gameObject.GetComponentsInChildren<AlertEffect>().Length, ComponentSingleton<GameSoundManager>.Instance.Alert);
	}

	private static void Aiming()
	{
		var level = Build();
		var gunner = level.Gunner;
		gunner.VisionFollowTarget = true;
		var effect = gunner.HumanAnimation.EffectAnimator.transform;
		// The effect child's turn is the angle of its local right vector in degrees, e.g. a
		// 30-degree turn about z gives (0.87, 0.5), and atan2 of that is 30.
		Action<string> show = when => Host.Print("{0}: {1}, deviation {2:0.#}, effect turned {3:0.#}, vision rays {4}, angle {5}, distance {6}, animation {7}", when, gunner.State,
			gunner.VisionCone.DeviationAngle, Math.Atan2((effect.localRotation * Vector3.right).y, (effect.localRotation * Vector3.right).x) * 180 / Math.PI,
			gunner.VisionCone.RayCount, gunner.VisionCone.Angle, gunner.VisionCone.Distance, gunner.HumanAnimation.State);
		gunner.AimToward(30, false, 1, true, true, false, new Utils.Range { MinValue = -10, MaxValue = 10 }, 0.5f, true);
		// Four half-second steps, two seconds in all.
		for (int i = 1; i <= 4; i++)
		{
			Engine.Frames(0.5f);
			show("AimToward 30 then sweep +-10, after " + i * 0.5f + "s");
		}
		gunner.StopAiming(true, true);
		Engine.Frames(0.5f);
		show("StopAiming");
		Alert(gunner, level.Zombie);
		Enter(gunner.Vision, level.Zombie);
		Engine.Frames(0.2f);
		show("target lost while charging");
		Engine.Frames(1f);
		show("1s later");
		Engine.Frames(3f);
		show("3s later");
	}

	public static void ShootAtZombie(HumanLevel level)
	{
		Alert(level.Gunner, level.Zombie);
		// Alerted from 5 away, then moved to x 3 so the zombie is 2 away, then one shot after a
		// frame.
		level.Gunner.transform.position = new Vector3(3, 0);
		Enter(level.Gunner.Vision, level.Zombie);
		Engine.Frame();
		Shoot(level.Gunner);
	}

	private static void Lost()
	{
		var level = Build();
		ShootAtZombie(level);
		Exit(level.Gunner.Vision, level.Zombie);
		Show("zombie leaves the vision after a shot:", level.Gunner);
		Engine.Frames(1.1f);
		Show("after TargetLostTimer:", level.Gunner);
		Engine.Frames(5.1f);
		Show("after AlertedTimer:", level.Gunner);
		Enter(level.Gunner.Vision, level.Neutral.gameObject);
		Show("a human walks into its vision:", level.Gunner);
		// A fresh level for the second case: ShootAtZombie fires once, and the next shot uses the
		// second of the gunner's 2 rounds.
		Engine.Clear();
		level = Build();
		ShootAtZombie(level);
		Engine.Frame();
		Shoot(level.Gunner);
		Host.Print("new level, second shot: weapon {0}, attacker {1}", level.Gunner.Weapon.State, level.Gunner.Attacker.State);
		Exit(level.Gunner.Vision, level.Zombie);
		Show("zombie leaves the vision while it reloads:", level.Gunner);
		Engine.Frames(1.1f);
		Show("after TargetLostTimer:", level.Gunner);
		Host.Print("weapon {0}", level.Gunner.Weapon.State);
		Engine.Frames(5.1f);
		Show("after AlertedTimer:", level.Gunner);
	}

	private static void Dead()
	{
		var level = Build();
		HumanBehaviour neutral = level.Neutral, fearful = level.Fearful;
		Alert(neutral, level.Crawler);
		Enter(neutral.Vision, level.Crawler);
		// One hit of 10 kills the neutral while it is alerted and targeting.
		neutral.Health.Damage(10, level.Crawler.transform, DamageType.Bite);
		Engine.Frame();
		Show("killed while targeting the crawler, a frame later:", neutral);
		Host.Print("weapon {0}, frozen {1}", neutral.Weapon.State, neutral.Frozen);
		var crawler = level.Crawler.GetComponent<Attacker>();
		crawler.Target = fearful.transform;
		fearful.OnGrabbed(level.Crawler.transform);
		// Grabbed, then killed with crawler damage; clearing the crawler's target stands for
		// letting go.
		fearful.Health.Damage(10, level.Crawler.transform, DamageType.Crawler);
		crawler.Target = null;
		Engine.Frame();
		Show("killed while grabbed, the crawler lets go:", fearful);
		Host.Print("alert reported {0}", fearful.AlertReporter.Reported);
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		pool.Despawn(neutral.transform);
		// Respawns from the pool, then kills the same instance a second time.
		Host.Print("respawned: same human {0}, health {1}", pool.Spawn(level.NeutralPrefab, null, new Vector3(-3, 0)) == neutral.transform, neutral.Health.Value);
		neutral.Health.Damage(10, level.Crawler.transform, DamageType.Bite);
		Host.Print("killed again: health {0}, frozen {1}", neutral.Health.Value, neutral.Frozen);
		// The gunner walks from the start (MoveOnStart), so Kill finds it moving.
		level.Gunner.Health.Kill(level.Crawler.transform, DamageType.Bite);
		Host.Print("gunner killed while walking: mover {0}, frozen {1}", level.Gunner.Mover.State, level.Gunner.Frozen);
		// An alert from the neutral's position, with 5 as the last argument, sent to a dead human.
		level.Gunner.OnAlert(neutral.gameObject, neutral.transform.position, 5f);
		Host.Print("a human's alert reaches the dead gunner: state {0}", level.Gunner.State);
	}

	private static void Fall()
	{
		var level = Build();
		var neutral = level.Neutral;
		Event(neutral, "CancelClimb");
		Host.Print("climb cancelled: mover {0}, senses {1}", neutral.Mover.State, neutral.SensesEnabled);
		var ground = new GameObject("ground").AddComponent<BoxCollider2D>();
		// The landing arrives as a collision with the ground at a relative velocity of 12 on y,
		// printed beside MinLandingVelocity; health starts at 3, so any landing damage shows in
		// the print.
		neutral.Mover.SendMessage("OnCollisionEnter2D", new Collision2D(ground) { relativeVelocity = new Vector2(0, 12) });
		Host.Print("lands at 12 (MinLandingVelocity {0}): mover {1}, senses {2}, health 3 -> {3}", neutral.MinLandingVelocity, neutral.Mover.State, neutral.SensesEnabled, neutral.Health.Value);
	}
}
