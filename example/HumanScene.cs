using Framework.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SignalLog : MonoBehaviour
{
	public int Alerted, Scared, Screamed;

	private void OnAlerted() { Alerted++; }
	private void OnScared() { Scared++; }
	private void OnScreamed() { Screamed++; }
}

public class Blast : MonoBehaviour
{
}

public class HumanLevel
{
	public HumanBehaviour Gunner, Neutral, Fearful;
	public GameObject Zombie, Crawler;
	public SignalLog Signals;
	public CharacterMutation Armor;
	public Transform NeutralPrefab;

	public HumanBehaviour[] Humans
	{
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
		ComponentSingleton<MutationSelector>.Instance.DnaMax = 100;
		level.Signals = new GameObject("signals").AddComponent<SignalLog>();
		var explosion = Engine.Prefab("explosion");
		explosion.AddComponent<Blast>();
		var explosionAsset = new GameObjectAsset();
		Host.Set(explosionAsset, "prefab", explosion);
		var asset = new HumanAsset { name = "human", VisionAngleRange = new Utils.Range { MinValue = -45, MaxValue = 45 }, ExplosionAssets = new[] { explosionAsset } };
		var oneshot = Alerter("oneshotAlerter");
		var continuous = Alerter("continuousAlerter");
		Func<string, HumanAttitude, int, bool, Transform> prefab = (name, attitude, magazine, left) =>
			HumanPrefab(level, asset, name, attitude, magazine, left, oneshot, continuous);
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		var gunnerPrefab = prefab("gunner", HumanAttitude.Combative, 2, false);
		gunnerPrefab.GetComponent<Mover>().MoveOnStart = true;
		level.NeutralPrefab = prefab("neutral", HumanAttitude.Neutral, 1, true);
		var fearfulPrefab = prefab("fearful", HumanAttitude.Fearfull, 0, false);
		fearfulPrefab.GetComponent<HumanBehaviour>().GrabbedOnAttacked = true;
		level.Gunner = pool.Spawn(gunnerPrefab, null, Vector3.zero).GetComponent<HumanBehaviour>();
		level.Neutral = pool.Spawn(level.NeutralPrefab, null, new Vector3(-3, 0)).GetComponent<HumanBehaviour>();
		level.Fearful = pool.Spawn(fearfulPrefab, null, new Vector3(-8, 0)).GetComponent<HumanBehaviour>();
		level.Zombie = Zombie("zombie", 5);
		level.Crawler = Zombie("crawler", -11);
		Engine.Frame();
		return level;
	}

	private static Transform HumanPrefab(HumanLevel level, HumanAsset asset, string name, HumanAttitude attitude, int magazine, bool left, Transform oneshot, Transform continuous)
	{
		var human = Engine.Prefab(name);
		human.transform.localRotation = Quaternion.Euler(0, left ? 180 : 0, 0);
		Host.Add<Health>(human, "health", 3f);
		Host.Add<Tags>(human);
		human.AddComponent<Rigidbody2D>();
		human.AddComponent<BoxCollider2D>();
		human.AddComponent<Mover>();
		human.AddComponent<Attacker>();
		Host.Add<Weapon>(human, "magazine", magazine, "reloadTimer", new Timer { Duration = 1 });
		human.AddComponent<Climber>();
		human.AddComponent<VisionCone>();
		Host.Add<Capsule>(human, "center", new Vector3(0, 1));
		human.AddComponent<Rage>();
		Host.Add<Mutation>(human, "allowed", new List<CharacterMutation> { level.Armor });
		human.AddComponent<EndGameTarget>();
		Host.Add<AssetInstance>(human, "Asset", asset);
		Host.Add<Stopper>(human, "enabled", false);
		human.AddComponent<Patroller>();
		human.AddComponent<Interact>();
		human.AddComponent<AlertReporter>();
		human.AddComponent<PhysicObjectThrower>();
		var proxy = human.AddComponent<CharacterSignalProxy>();
		foreach (var signal in new[] { "OnAlerted", "OnScared", "OnScreamed" })
		{
			Host.Set(Host.Get<SignalSender>(proxy, signal), "receivers", new List<SignalSender.Receiver> { new SignalSender.Receiver { Target = level.Signals.gameObject, Method = signal } });
		}
		Host.Add<HumanAnimationController>(human, "EffectAnimator", Child(human, "Effect").AddComponent<Animator>());
		Host.Add<Character>(human, "alertZone", Sense(human, "AlertZone", "OnAlert", null));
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
		sense.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
	}

	// The one-shot alerters spread: each reaches the alert zones within its radius, then ends.
	public static void Spread(HumanLevel level)
	{
		foreach (var from in level.Humans)
		{
			foreach (var alert in from.AlertZone.gameObject.GetComponentsInChildren<AlertEffect>().Where(a => a.gameObject.activeSelf))
			{
				foreach (var to in level.Humans.Where(h => h != from && Vector3.Distance(h.transform.position, alert.transform.position) <= alert.AlertRadius))
				{
					Host.Print("{0}'s alerter (radius {1}) reaches {2}", from.gameObject.name, alert.AlertRadius, to.gameObject.name);
					Enter(to.AlertZone, alert.gameObject);
				}
				ComponentSingleton<GamePoolManager>.Instance.Despawn(alert.transform);
			}
		}
	}

	public static void Event(HumanBehaviour human, string name)
	{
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
		foreach (var job in new Action[] { Notice, Fight, Lifecycle, Death, Powers, Life, Aiming })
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
		Spread(level);
		Enter(level.Fearful.DangerZone, level.Crawler);
		Show("crawler in danger zone:", level.Fearful);
		Spread(level);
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
		Event(human, "HandleAlert");
	}

	public static void Shoot(HumanBehaviour human)
	{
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
		Enter(gunner.Vision, level.Zombie);
		Show("zombie 5 away:", gunner);
		gunner.transform.position = new Vector3(3, 0);
		Enter(gunner.Vision, level.Zombie);
		Show("zombie 2 away:", gunner);
		Host.Print("stopper on {0}", gunner.Stopper.enabled);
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
		Host.Print("cornered {0}, Scared signals {1}", Host.Get<bool>(fearful, "cornered"), level.Signals.Scared);
	}

	private static void Lifecycle()
	{
		var level = Build();
		HumanBehaviour gunner = level.Gunner, neutral = level.Neutral, fearful = level.Fearful;
		neutral.RandomFlip = true;
		neutral.RandomFlipSeed = 7;
		var flips = new List<string>();
		for (float end = Time.time + 4; Time.time < end; Engine.Frame())
		{
			if (neutral.FlipTimer.Started && (flips.Count == 0 || flips.Last() != neutral.FlipTimer.Duration.ToString("0.00")))
			{
				flips.Add(neutral.FlipTimer.Duration.ToString("0.00"));
			}
		}
		Host.Print("neutral, idle with RandomFlip, seed 7: flip delays {0}, animation {1}", string.Join(", ", flips), neutral.HumanAnimation.State);
		Alert(gunner, level.Zombie);
		Enter(gunner.Vision, level.Zombie);
		Engine.Frames(0.2f);
		Show("zombie out of sight:", gunner);
		Engine.Frames(1.1f);
		Show("after TargetLostTimer:", gunner);
		Engine.Frames(5.1f);
		Show("after AlertedTimer:", gunner);
		Event(gunner, "OnAlertEnd");
		Show("OnAlertEnd:", gunner);
		Host.Print("alert reported {0}, ignoring human alerts {1}", gunner.AlertReporter.Reported, gunner.IgnoreHumanAlertTimer.Started);
		Enter(neutral.DangerZone, level.Crawler);
		Show("OnDanger when idle:", neutral);
		Event(neutral, "HandleAlert");
		Enter(neutral.DangerZone, level.Crawler);
		Show("OnDanger when alerted:", neutral);
		fearful.SetScaredOnAlert = true;
		Enter(fearful.DangerZone, level.Crawler);
		Show("OnDanger, scared on alert:", fearful);
		Engine.Frames(2.1f);
		Show("after ScaredTimer:", fearful);
	}

	private static void Death()
	{
	}

	private static void Powers()
	{
	}

	private static void Life()
	{
	}

	private static void Aiming()
	{
	}
}
