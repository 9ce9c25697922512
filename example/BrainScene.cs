/*
 * Assembles a brain boss from bare GameObjects and wires its private fields by reflection while it
 * is inactive. It then drives one scripted fight by sending the brain the messages that
 * collisions, triggers, animation events and zone signals would send, printing its state after
 * each step. Log is the shared recorder: Build points every brain signal at the level's log, and
 * Zombie turns another log's object into a character so the messages it receives land in that
 * log's list. Play chains Shoot, ForceField, EndAttack and Until, and Until advances frames until
 * a condition holds.
 */
using Framework.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BrainScene
{
	/// <summary>
	/// Build gives this number to the brain's cannonLayer, and Shoot puts every ball on it, so the
	/// balls sit on the layer the brain was given.
	/// </summary>
	public const int CannonLayer = 8;

	// Receives the brain's signals (the level's objects would) and a character's death.
	public class Log : MonoBehaviour
	{
		/// <summary>
		/// Signal names in arrival order; only Take empties the list.
		/// </summary>
		public readonly List<string> Entries = new List<string>();

		/// <summary>
		/// Joins the entries with ", " and then clears them, so each call reports only what arrived
		/// since the previous call; with nothing recorded the result is empty.
		/// </summary>
		public string Take()
		{
			var entries = string.Join(", ", Entries);
			Entries.Clear();
			return entries;
		}

		private void OnInactivate() { Entries.Add("OnInactivate"); }
		private void OnActivate() { Entries.Add("OnActivate"); }
		private void OnEndPhase1() { Entries.Add("OnEndPhase1"); }
		private void OnEndPhase2() { Entries.Add("OnEndPhase2"); }
		private void OnAttackLeftCannon() { Entries.Add("OnAttackLeftCannon"); }
		private void OnAttackRightCannon() { Entries.Add("OnAttackRightCannon"); }
		private void OnLeftShieldHit() { Entries.Add("OnLeftShieldHit"); }
		private void OnRightShieldHit() { Entries.Add("OnRightShieldHit"); }
		private void OnDeath() { Entries.Add("OnDeath"); }
		/// <summary>
		/// The only handler that takes an argument: the damage type carried in the Parameters
		/// becomes part of the entry, e.g. "OnDie by Explosion".
		/// </summary>
		private void OnDie(Parameters parameters) { Entries.Add("OnDie by " + parameters.GetValue<DamageType>("DamageType")); }
	}

	/// <summary>
	/// Writes the dictionary's private keys and values arrays directly. They are paired by index,
	/// so values must give one entry per key in the same order; params lets Build write the timing
	/// tables inline.
	/// </summary>
	private static T Fill<T, TKey, TValue>(T dictionary, TKey[] keys, params TValue[] values) where T : UnityDictionary<TKey, TValue>
	{
		Host.Set(dictionary, "keys", keys);
		Host.Set(dictionary, "values", values);
		return dictionary;
	}

	/// <summary>
	/// The child is activated before T is added, but it stays inactive in the hierarchy while its
	/// parent is, so the component starts together with the rest of the brain.
	/// </summary>
	private static T Part<T>(string name, Transform parent) where T : Component
	{
		var part = Host.Inactive(name, parent);
		part.SetActive(true);
		return part.AddComponent<T>();
	}

	public static BrainBehaviour Build(Log log)
	{
		// The root starts inactive so every field below is set before the brain's components run
		// their startup at the final SetActive(true).
		var gameObject = Host.Inactive("brain");
		var brain = gameObject.AddComponent<BrainBehaviour>();
		// Order matters: Fill pairs these four colliders by position with BrainCollider's values
		// in declared order.
		var colliders = new Collider2D[] { Part<BoxCollider2D>("leftLobe", brain.transform), Part<BoxCollider2D>("rightLobe", brain.transform),
			Part<BoxCollider2D>("leftShield", brain.transform), Part<BoxCollider2D>("rightShield", brain.transform) };
		// The eye gets its own child, while the lobe sprites sit on the lobe collider objects; the
		// ids "eye", "leftLobe" and "rightLobe" they get below are the ids Play passes to
		// Health.Damage.
		var sprites = new[] { Part<tk2dBaseSprite>("eye", brain.transform), colliders[0].gameObject.AddComponent<tk2dBaseSprite>(), colliders[1].gameObject.AddComponent<tk2dBaseSprite>() };
		// One child per shield, named from the enum (e.g. "LeftForceField"), with a collider and a
		// BrainForceField that is given its brain and side; the array keeps the Left, Right order
		// that ForceField indexes into.
		var forceFields = Array.ConvertAll(new[] { ShieldPosition.Left, ShieldPosition.Right }, p => Host.Add<BrainForceField>(Part<BoxCollider2D>(p + "ForceField", brain.transform).gameObject, "brain", brain, "position", p).gameObject);
		// Each timing table below lists nine values, paired in order with these enum values.
		var attacks = (BrainAttackType[])Enum.GetValues(typeof(BrainAttackType));
		var animation = Host.Add<BrainAnimationController>(gameObject, "sprites", Fill(new SpriteIdentifier(), new[] { "eye", "leftLobe", "rightLobe" }, sprites),
			"forceFields", forceFields, "forceFieldImpact", Host.Inactive("impact", brain.transform).transform);
		// Three points of health; every Damage call in Play deals one point.
		Host.Add<Health>(gameObject, "health", 3f);
		// Add reuses the BrainBehaviour added above and only sets its fields. Phase speeds are
		// Phase1 1, Phase2 1.25, Phase3 2 and Cutscene 1. checkAttack lasts 2 s, and Play measures
		// it after EnterLeftBalcony.
		Host.Add<BrainBehaviour>(gameObject, "animation", animation, "health", gameObject.GetComponent<Health>(), "physicMaterial", new PhysicsMaterial2D(),
			"hitBrainColliders", Fill(new BrainColliderIdentifier(), (BrainCollider[])Enum.GetValues(typeof(BrainCollider)), colliders),
			"phaseSpeed", Fill(new BrainPhaseTimings(), new[] { BrainPhase.Phase1, BrainPhase.Phase2, BrainPhase.Phase3, BrainPhase.Cutscene }, 1f, 1.25f, 2f, 1f),
			"chargeDurations", Fill(new BrainAttackTimings(), attacks, 1f, 1f, 1.5f, 1.5f, 2f, 2f, 0.5f, 1f, 1f),
			"attackCooldowns", Fill(new BrainAttackTimings(), attacks, 1f, 1f, 1.5f, 1.5f, 1.5f, 1.5f, 0f, 1f, 1f),
			"attackSpeed", Fill(new BrainAttackTimings(), attacks, 1f, 1f, 1.5f, 1.5f, 1f, 1f, 2f, 1f, 1f),
			"inactiveDuration", 2f, "cutsceneInactiveDuration", 4f, "checkAttack", new Timer { Duration = 2f });
		// Changes the number inside the brain's existing Layer object instead of replacing the
		// object.
		Host.Set(Host.Get<Layer>(brain, "cannonLayer"), "layer", CannonLayer);
		// Each SignalSender field on the brain is named after its signal, and its receiver calls
		// the Log method of the same name on the level log's object.
		foreach (var signal in new[] { "OnInactivate", "OnActivate", "OnEndPhase1", "OnEndPhase2", "OnAttackLeftCannon", "OnAttackRightCannon", "OnLeftShieldHit", "OnRightShieldHit", "OnDeath" })
		{
			Host.Get<List<SignalSender.Receiver>>(Host.Get<SignalSender>(brain, signal), "receivers").Add(new SignalSender.Receiver { Target = log.gameObject, Method = signal });
		}
		// Activating last runs the brain's startup with all fields and receivers in place.
		gameObject.SetActive(true);
		return brain;
	}

	public static Log NewLog(string name)
	{
		return new GameObject(name).AddComponent<Log>();
	}

	/// <summary>
	/// The log's own object becomes the character, so messages sent to the zombie, such as OnDeath
	/// or OnDie, reach its Log. The collider is returned because OnTriggerEnter2D takes one.
	/// </summary>
	public static Collider2D Zombie(Log log)
	{
		var zombie = log.gameObject;
		zombie.AddComponent<Health>();
		zombie.AddComponent<Character>();
		return zombie.AddComponent<BoxCollider2D>();
	}

	// A cannon ball on the cannon layer hits a force field at a point.
	public static void Shoot(BrainBehaviour brain, ShieldPosition position)
	{
		// Each shot makes a fresh ball. Its contact point is x -2 for the left shield and 2 for
		// the right, at y 1; Play prints the impact transform's position after each shot.
		var ball = new GameObject("cannonBall") { layer = CannonLayer }.AddComponent<BoxCollider2D>();
		ForceField(brain, position).SendMessage("OnCollisionEnter2D", new Collision2D(ball, new ContactPoint2D { point = new Vector2(position == ShieldPosition.Left ? -2 : 2, 1) }));
	}

	public static BrainForceField ForceField(BrainBehaviour brain, ShieldPosition position)
	{
		// Picks by the enum's integer value from the array that Build filled in Left, Right order.
		return Host.Get<GameObject[]>(brain.GetComponent<BrainAnimationController>(), "forceFields")[(int)position].GetComponent<BrainForceField>();
	}

	// The attack animation's end event, once the attack has fired.
	public static void EndAttack(BrainBehaviour brain)
	{
		var animation = brain.GetComponent<BrainAnimationController>();
		// If the animation is already in a Fire state, no frames run.
		Until(() => animation.State.StartsWith("Fire"));
		brain.gameObject.SendMessage("StopAttack");
	}

	// Runs frames until done (at most 20 s) and gives the seconds it took.
	public static float Until(Func<bool> done)
	{
		var start = Time.time;
		// done is tested before each frame, so a condition that is already true returns 0; the
		// 200-frame cap bounds a condition that never holds.
		for (int i = 0; i < 200 && !done(); i++)
		{
			Engine.Frame();
		}
		return Time.time - start;
	}

	public static void Play(string[] args)
	{
		Host.Begin("brain");
		var level = NewLog("level");
		var brain = Build(level);
		var animation = brain.GetComponent<BrainAnimationController>();
		var health = brain.GetComponent<Health>();
		var colliders = Host.Get<BrainColliderIdentifier>(brain, "hitBrainColliders");
		var music = ComponentSingleton<MusicPlayer>.Instance;
		// Rebuilt on every call, so each print shows current values; colliders are read for the
		// left lobe and the left shield only.
		Func<string> brainState = () => string.Format("state {0}, phase {1} (speed {2}), beat {3}, animation {4}, health {5}, lobe/shield colliders {6}/{7}",
			brain.State, brain.Phase, brain.PhaseSpeed, music.BrainBeat, animation.State ?? "none", health.Value, colliders[BrainCollider.LeftLobe].enabled, colliders[BrainCollider.LeftShield].enabled);
		// One frame runs before the first reading.
		Engine.Frame();
		Host.Print("start: {0}", brainState());
		brain.gameObject.SendMessage("SetCutscenePhase");
		Host.Print("SetCutscenePhase signal: {0}", brainState());
		// The wait that follows measures how long the brain takes to reach Attacking after the
		// zone signal.
		brain.gameObject.SendMessage("EnterLeftBalcony");
		var waited = Until(() => brain.State == BrainState.Attacking);
		Host.Print("EnterLeftBalcony signal, checkAttack completes after {0:0.#}s: attack {1}, {2}", waited, animation.AttackType, brainState());
		waited = Until(() => animation.State.StartsWith("Fire"));
		Host.Print("fires {0:0.#}s later (to the frame): animation {1} at speed {2}", waited, animation.State, animation.Speed);
		var zombie = Zombie(NewLog("zombie"));
		// The trigger message goes to the brain itself, with the zombie's collider, while an
		// attack is firing.
		brain.SendMessage("OnTriggerEnter2D", zombie);
		Host.Print("zombie enters its trigger while it attacks: zombie health {0}, {1}", zombie.GetComponent<Health>().Value, zombie.GetComponent<Log>().Take());
		EndAttack(brain);
		Host.Print("attack's end event (StopAttack): {0}, cooldown started {1}", brainState(), Host.Get<Timer>(brain, "lastAttackCooldown").Started);
		zombie = Zombie(NewLog("zombie2"));
		// This Collision2D has no contact point, unlike the ones Shoot sends.
		ForceField(brain, ShieldPosition.Left).SendMessage("OnCollisionEnter2D", new Collision2D(zombie));
		Host.Print("zombie collides with the left force field: zombie health {0}, {1}", zombie.GetComponent<Health>().Value, zombie.GetComponent<Log>().Take());
		// One pass per shield: shoot it, read the impact, deal a point of damage, wait for the
		// next attack and end it. The left pass also fires an early shot on the right shield and
		// hits the eye.
		foreach (var position in new[] { ShieldPosition.Left, ShieldPosition.Right })
		{
			Shoot(brain, position);
			var impact = Host.Get<Transform>(animation, "forceFieldImpact");
			Host.Print("cannon shot on the {0} shield: {1}; impact at {2} shown {3}; signals {4}", position, brainState(), (Vector2)impact.position, impact.gameObject.activeSelf, level.Take());
			if (position == ShieldPosition.Left)
			{
				Shoot(brain, ShieldPosition.Right);
				Host.Print("a shot on the Right shield before the cannon attack ends: force fields shown {0} {1}; signals {2}",
					ForceField(brain, ShieldPosition.Left).gameObject.activeSelf, ForceField(brain, ShieldPosition.Right).gameObject.activeSelf, level.Take());
			}
			// No damage id is given here, unlike the eye and lobe hits.
			health.Damage(1, null, DamageType.Explosion);
			Host.Print("damage while stunned: health {0}", health.Value);
			waited = Until(() => brain.State == BrainState.Attacking);
			Host.Print("after {0:0.##}s: attack {1}, {2}, force fields shown {3} {4}; signals {5}", waited, animation.AttackType, brainState(),
				ForceField(brain, ShieldPosition.Left).gameObject.activeSelf, ForceField(brain, ShieldPosition.Right).gameObject.activeSelf, level.Take());
			EndAttack(brain);
			Host.Print("counter-attack's end event: attack {0}, {1}; signals {2}", animation.AttackType, brainState(), level.Take());
			if (position == ShieldPosition.Left)
			{
				health.Damage(1, null, DamageType.Explosion, "eye");
				Host.Print("eye hit while it attacks: {0}, sprites hit: {1}; signals {2}", brainState(), string.Join(", ", animation.Hits), level.Take());
				waited = Until(() => brain.State == BrainState.Idle);
				Host.Print("after {0:0.##}s: {1}; signals {2}", waited, brainState(), level.Take());
			}
		}
		EndAttack(brain);
		Host.Print("cannon attack's end event: {0}", brainState());
		// Cleared so the next print lists only the sprites hit by the two damages below.
		animation.Hits.Clear();
		health.Damage(1, null, DamageType.Explosion, "leftLobe");
		health.Damage(1, null, DamageType.Explosion);
		Host.Print("damage on the left lobe, then without id: {0}, sprites hit: {1}", brainState(), string.Join(", ", animation.Hits));
		health.Damage(1, null, DamageType.Explosion, "rightLobe");
		// Shows the enabled flag of all four colliders, in the order the dictionary's Values
		// returns them.
		Host.Print("damage on the right lobe: {0}, colliders enabled {1}; signals {2}", brainState(), string.Join(" ", Array.ConvertAll(colliders.Values.ToArray(), c => c.enabled)), level.Take());
		brain.gameObject.SendMessage("EnterRightAisle");
		// Runs frames while the brain is Dead, up to Until's 200-frame cap.
		Until(() => brain.State != BrainState.Dead);
		Host.Print("zone signal, 20s later: {0}", brainState());
	}
}
