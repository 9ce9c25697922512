/*
 * Builds the alarm, barricade and bonus barrel props in code and runs each through a short script,
 * printing what it sees with Host.Print instead of asserting. Each builder attaches the prop's
 * component with Host.Add and passes its private fields as name, value pairs, which Host.Get later
 * reads back; Host.Set fills plain objects the same way. Barricade and barrel objects start
 * inactive and are activated only after their fields are set. The Barrel scene uses a barricade as
 * the target of the barrel's unlock signal, so an unlock shows up as the barricade's colliders
 * going off.
 */
using Framework.Events;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PropScenes
{
	/// <summary>
	/// Makes an alarm prefab whose animation and alert prefab are wired into its Alarm component.
	/// The Alarm scene passes a duration of 2 s and samples the animation at 1 s and at 2.5 s, one
	/// on each side of it.
	/// </summary>
	public static Transform AlarmPrefab(bool playAlert, float duration)
	{
		var alertPrefab = Engine.Prefab("alert");
		var alarmPrefab = Engine.Prefab("alarm");
		var animation = alarmPrefab.AddComponent<ActivableAnimationController>();
		Host.Add<Alarm>(alarmPrefab, "playAlert", playAlert, "animation", animation, "alertPrefab", alertPrefab.transform, "duration", duration);
		return alarmPrefab.transform;
	}

	public static void Alarm(string[] args)
	{
		// Runs the whole script once with playAlert true and once with it false. In the false run
		// the alert field is expected to be empty, and the prints report that as no alert instead
		// of dereferencing it.
		foreach (var playAlert in new[] { true, false })
		{
			Host.Begin("alarm, playAlert " + playAlert);
			var prefab = AlarmPrefab(playAlert, 2f);
			var pool = ComponentSingleton<GamePoolManager>.Instance;
			var alarm = pool.Spawn(prefab, null, Vector3.zero).GetComponent<Alarm>();
			alarm.StartAlert();
			var alert = Host.Get<Transform>(alarm, "alert");
			Host.Print("StartAlert: {0}", alert == null ? "no alert" : "alert spawned under the alarm: " + (alert.parent == alarm.transform) + ", at " + alert.localPosition);
			Engine.Frames(1f);
			// A null animation State is printed as active.
			Host.Print("after 1s: animation {0}", alarm.GetComponent<AnimationController>().State ?? "active");
			Engine.Frames(1.5f);
			Host.Print("after 2.5s: animation {0}", alarm.GetComponent<AnimationController>().State ?? "active");
			alarm.StopAlert();
			Host.Print("StopAlert: {0}", alert == null ? "no alert" : "alert despawned: active " + alert.gameObject.activeSelf + ", under the alarm " + (alert.parent == alarm.transform));
			alarm.StartAlert();
			// Checks whether a second StartAlert after StopAlert reuses the same alert transform,
			// and whether activeTimer runs again.
			Host.Print("StartAlert again: alert reused {0}, timer started {1}", alert != null && Host.Get<Transform>(alarm, "alert") == alert, Host.Get<Timer>(alarm, "activeTimer").Started);
			// Despawning and then spawning the same prefab shows whether the pool hands back this
			// very alarm, and which of its state survives the round trip.
			pool.Despawn(alarm.transform);
			var respawned = pool.Spawn(prefab, null, Vector3.zero).GetComponent<Alarm>();
			Host.Print("despawned and respawned: same alarm {0}, alert kept {1}, timer started {2}", respawned == alarm,
				Host.Get<Transform>(respawned, "alert") != null, Host.Get<Timer>(respawned, "activeTimer").Started);
			respawned.StartAlert();
			// Counts the active transforms under the respawned alarm but leaves out the alarm's
			// own, because GetComponentsInChildren also returns the object it is called on.
			Host.Print("StartAlert after respawn: active alerts under the alarm {0}", respawned.gameObject.GetComponentsInChildren<Transform>().Count(t => t != respawned.transform && t.gameObject.activeSelf));
		}
	}

	public static BarricadeBehaviour BuildBarricade()
	{
		var gameObject = Host.Inactive("barricade");
		// Two child colliders, left and right, each on its own object, plus an effect child that
		// this builder never activates.
		var colliders = new[] { Host.Inactive("left", gameObject.transform).AddComponent<BoxCollider2D>(), Host.Inactive("right", gameObject.transform).AddComponent<BoxCollider2D>() };
		var effect = Host.Inactive("effect", gameObject.transform);
		foreach (var collider in colliders)
		{
			collider.gameObject.SetActive(true);
		}
		var barricade = Host.Add<BarricadeBehaviour>(gameObject, "colliders", colliders, "effect", effect);
		// The root is activated only now, so anything the barricade runs on activation finds its
		// colliders and effect already set.
		gameObject.SetActive(true);
		return barricade;
	}

	public static void Barricade(string[] args)
	{
		Host.Begin("barricade");
		var barricade = BuildBarricade();
		// Reads the barricade's own fields back, so the prints show the very colliders and effect
		// it holds.
		var colliders = Host.Get<BoxCollider2D[]>(barricade, "colliders");
		var effect = Host.Get<GameObject>(barricade, "effect");
		Host.Print("before Break: colliders enabled {0} {1}, effect active {2}", colliders[0].enabled, colliders[1].enabled, effect.activeSelf);
		barricade.Break();
		Host.Print("after Break: colliders enabled {0} {1}, effect active {2}", colliders[0].enabled, colliders[1].enabled, effect.activeSelf);
	}

	public static BonusBarrelBehaviour BuildBarrel(BarricadeBehaviour receiver, int dna)
	{
		var gameObject = Host.Inactive("barrel");
		gameObject.AddComponent<BonusBarrelAnimationController>();
		var body = gameObject.AddComponent<Rigidbody2D>();
		var colliders = new Collider2D[] { gameObject.AddComponent<BoxCollider2D>() };
		var trigger = gameObject.AddComponent<BoxCollider2D>();
		var reward = new BonusReward();
		Host.Set(reward, "dna", dna);
		var unlocked = new SignalSender();
		// The unlock signal names the barricade's object and the method Break. This is how an
		// unlocked barrel reaches the barricade in the Barrel scene.
		Host.Set(unlocked, "receivers", new List<SignalSender.Receiver> { new SignalSender.Receiver { Target = receiver.gameObject, Method = "Break" } });
		var barrel = Host.Add<BonusBarrelBehaviour>(gameObject, "bonusReward", reward, "body", body, "colliders", colliders, "trigger", trigger, "OnUnlocked", unlocked);
		gameObject.SetActive(true);
		return barrel;
	}

	/// <summary>
	/// A bare touching object: a box collider on a new object whose Tags component holds the given
	/// tags. It serves as the other side of a collision or a trigger.
	/// </summary>
	public static Collider2D Toucher(string name, Tag tags)
	{
		var gameObject = new GameObject(name);
		Host.Add<Tags>(gameObject, "tags", tags);
		return gameObject.AddComponent<BoxCollider2D>();
	}

	public static void Barrel(string[] args)
	{
		Host.Begin("barrel");
		var selector = ComponentSingleton<MutationSelector>.Instance;
		// DNA starts at 5 of a 50 maximum and the barrel's reward is 10, so the printed DNA shows
		// whether the 10 is paid, and when.
		selector.Dna = 5;
		selector.DnaMax = 50;
		var receiver = BuildBarricade();
		var barrel = BuildBarrel(receiver, 10);
		var body = barrel.GetComponent<Rigidbody2D>();
		// A nonzero velocity lets the print after the zombie's touch show whether the barrel's
		// body was stopped.
		body.velocity = new Vector2(1, -2);
		var human = Toucher("human", Tag.Vip);
		var zombie = Toucher("zombie", Tag.Zombie);
		Host.Print("barrel awake: body kinematic {0}", body.isKinematic);
		// Collisions are delivered by SendMessage, with a Collision2D built from the toucher's
		// collider and no contact points.
		barrel.SendMessage("OnCollisionEnter2D", new Collision2D(human));
		// Receiver broken is read as the barricade's first child box collider, the left one, being
		// disabled.
		Host.Print("human tagged Vip touches it: animation {0}, DNA {1}, receiver broken {2}", barrel.AnimationController.State ?? "idle", selector.Dna, !receiver.GetComponentInChildren<BoxCollider2D>().enabled);
		barrel.SendMessage("OnCollisionEnter2D", new Collision2D(zombie));
		Host.Print("zombie touches it: animation {0}, body kinematic {1} gravity {2} velocity {3}, colliders enabled {4}, trigger enabled {5}, DNA {6}, receiver broken {7}",
			barrel.AnimationController.State, body.isKinematic, body.gravityScale, body.velocity, Host.Get<Collider2D[]>(barrel, "colliders")[0].enabled, Host.Get<Collider2D>(barrel, "trigger").enabled,
			selector.Dna, !receiver.GetComponentInChildren<BoxCollider2D>().enabled);
		// A second touch, through the trigger this time, shows whether the reward can be collected
		// twice.
		barrel.SendMessage("OnTriggerEnter2D", zombie);
		Host.Print("zombie enters its trigger again: DNA {0}", selector.Dna);
	}
}
