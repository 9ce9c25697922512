/*
 * Xunit tests of the brain boss, each run on a freshly built brain. They drive it with zone
 * signals, cannon shots and damage, then check its state, phase, animation, music beat and the
 * events written to a level log. The constructor builds the brain and runs one frame. Attacks
 * plays attacks through to their end one at a time, and ShieldHit pairs a shot with the two
 * attacks that follow it. level.Take returns the events logged since the previous Take, joined
 * with commas, as the two calls in the cannon test show.
 */
using System.Collections.Generic;
using Xunit;

public class BrainTests
{
	private readonly BrainScene.Log level;
	private readonly BrainBehaviour brain;
	private readonly BrainAnimationController animation;
	private readonly Health health;

	public BrainTests()
	{
		Host.Begin("test");
		level = BrainScene.NewLog("level");
		brain = BrainScene.Build(level);
		animation = brain.GetComponent<BrainAnimationController>();
		health = brain.GetComponent<Health>();
		// One frame runs before any test, so start-up code has finished before the first signal or
		// shot.
		UnityEngine.Engine.Frame();
	}

	/// <summary>
	/// Sends each signal in order. Then, for each of count attacks, it waits for Attacking, records
	/// the animation's attack type and ends the attack. For example, Attacks(3, "EnterLeftAisle",
	/// "EnterRightAisle") yields three types.
	/// </summary>
	private List<BrainAttackType> Attacks(int count, params string[] signals)
	{
		foreach (var signal in signals)
		{
			brain.gameObject.SendMessage(signal);
		}
		var attacks = new List<BrainAttackType>();
		for (int i = 0; i < count; i++)
		{
			BrainScene.Until(() => brain.State == BrainState.Attacking);
			attacks.Add(animation.AttackType);
			BrainScene.EndAttack(brain);
		}
		return attacks;
	}

	/// <summary>
	/// A shot on one shield followed by the two attacks it sets off, a circular attack and that
	/// side's cannon, as the cannon test asserts. The next step therefore starts only after both
	/// attacks have ended.
	/// </summary>
	private void ShieldHit(ShieldPosition position)
	{
		BrainScene.Shoot(brain, position);
		Attacks(2);
	}

	[Fact]
	public void ZoneSignalAttacksAndEndEventReturnsToIdle()
	{
		brain.gameObject.SendMessage("EnterRightBalcony");
		BrainScene.Until(() => brain.State == BrainState.Attacking);
		Assert.Equal("ChargeAttackRightTop", animation.State);
		BrainScene.EndAttack(brain);
		Assert.Equal(BrainState.Idle, brain.State);
	}

	[Fact]
	public void CannonShotStunsCounterAttacksAndFiresTheShieldsCannon()
	{
		// The first shot stuns the brain. The second, fired while it is stunned, is not logged, so
		// only the left shield hit appears.
		BrainScene.Shoot(brain, ShieldPosition.Left);
		Assert.Equal(BrainState.Inactive, brain.State);
		BrainScene.Shoot(brain, ShieldPosition.Right);
		Assert.Equal("OnInactivate, OnLeftShieldHit", level.Take());
		Assert.Equal(new[] { BrainAttackType.CircularAttack, BrainAttackType.AttackLeftCannon }, Attacks(2));
		Assert.Equal(BrainPhase.Phase2, brain.Phase);
		Assert.Equal(2, ComponentSingleton<MusicPlayer>.Instance.BrainBeat);
		Assert.Equal("OnActivate, OnEndPhase1, OnAttackLeftCannon", level.Take());
	}

	[Fact]
	public void EyeHitWhileAttackingStunsAndOtherDamageIsRefusedBeforePhase3()
	{
		// Damage with no part name, dealt before any attack, must not count as an eye hit: Hits
		// ends up holding the eye flash only.
		health.Damage(1, null, DamageType.Fire);
		brain.gameObject.SendMessage("EnterLeftBalcony");
		BrainScene.Until(() => brain.State == BrainState.Attacking);
		health.Damage(1, null, DamageType.Fire, "eye");
		Assert.Equal(BrainState.Inactive, brain.State);
		Assert.Equal("Stun", animation.State);
		Assert.Equal(new[] { "eye flashed" }, animation.Hits);
		Assert.Equal(3, health.Value);
	}

	[Fact]
	public void SecondShieldHitMovesToPhase3AndDisablesTheForceFields()
	{
		ShieldHit(ShieldPosition.Left);
		Assert.True(BrainScene.ForceField(brain, ShieldPosition.Right).gameObject.activeSelf);
		ShieldHit(ShieldPosition.Right);
		Assert.Equal(BrainPhase.Phase3, brain.Phase);
		Assert.Equal(3, ComponentSingleton<MusicPlayer>.Instance.BrainBeat);
		Assert.False(BrainScene.ForceField(brain, ShieldPosition.Left).gameObject.activeSelf);
		Assert.False(BrainScene.ForceField(brain, ShieldPosition.Right).gameObject.activeSelf);
	}

	[Fact]
	public void Phase3DamageHitsSpritesUntilItDiesAndThenItNeverAttacks()
	{
		ShieldHit(ShieldPosition.Left);
		ShieldHit(ShieldPosition.Right);
		// In phase 3, 1 damage to leftLobe plus 2 with no part give four sprite hits in the
		// asserted order, and the brain dies.
		health.Damage(1, null, DamageType.Fire, "leftLobe");
		health.Damage(2, null, DamageType.Fire);
		Assert.Equal(new[] { "leftLobe damaged", "eye damaged", "leftLobe damaged", "rightLobe damaged" }, animation.Hits);
		Assert.Equal(BrainState.Dead, brain.State);
		Assert.All(Host.Get<BrainColliderIdentifier>(brain, "hitBrainColliders").Values, c => Assert.False(c.enabled));
		Assert.EndsWith("OnDeath", level.Take());
		// After death, a zone signal followed by a wait on a condition that never holds must leave
		// the brain dead and on the Die animation.
		brain.gameObject.SendMessage("EnterLeftBalcony");
		BrainScene.Until(() => false);
		Assert.Equal(BrainState.Dead, brain.State);
		Assert.Equal("Die", animation.State);
	}

	[Fact]
	public void CharactersTouchingItAreKilled()
	{
		var walker = BrainScene.Zombie(BrainScene.NewLog("walker"));
		// Touching the brain's trigger while it is not attacking leaves the zombie's health at 1.
		// Only the force field kills, by Electricity, or the trigger during an attack, by Plasma.
		brain.SendMessage("OnTriggerEnter2D", walker);
		Assert.Equal(1, walker.GetComponent<Health>().Value);
		BrainScene.ForceField(brain, ShieldPosition.Right).SendMessage("OnCollisionEnter2D", new UnityEngine.Collision2D(walker));
		Assert.Equal("OnDie by Electricity", walker.GetComponent<BrainScene.Log>().Take());
		var runner = BrainScene.Zombie(BrainScene.NewLog("runner"));
		brain.gameObject.SendMessage("EnterLeftBalcony");
		BrainScene.Until(() => brain.State == BrainState.Attacking);
		brain.SendMessage("OnTriggerEnter2D", runner);
		Assert.Equal("OnDie by Plasma", runner.GetComponent<BrainScene.Log>().Take());
	}

	[Fact]
	public void AisleAttacksAlternateWhileBalconyAttacksRepeat()
	{
		// Aisle signals give alternating sweeps, Left, Right, Left, over three attacks. The
		// balcony signals give AttackLeftTop both times, even though the right balcony signal came
		// last.
		Assert.Equal(new[] { BrainAttackType.LeftSweep, BrainAttackType.RightSweep, BrainAttackType.LeftSweep }, Attacks(3, "EnterLeftAisle", "EnterRightAisle"));
		Assert.Equal(new[] { BrainAttackType.AttackLeftTop, BrainAttackType.AttackLeftTop }, Attacks(2, "EnterLeftBalcony", "EnterRightBalcony"));
	}
}
