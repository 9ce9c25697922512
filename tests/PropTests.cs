/*
 * Exercises the game's props, its timer and its object pool inside a host that the constructor
 * starts. Tests spawn and despawn through the shared GamePoolManager and MutationSelector
 * singletons, read private fields with Host.Get, and advance time with Engine.Frames so that
 * timers and animations run. Parallel runs are turned off for the whole assembly because these
 * singletons are shared between tests.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PropTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so the host is started before each one.
	/// </summary>
	public PropTests()
	{
		Host.Begin("test");
	}

	[Fact]
	public void AlarmSpawnsItsAlertGoesInactiveAndResetsOnDespawnWithItsAlert()
	{
		var prefab = PropScenes.AlarmPrefab(true, 1f);
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		var alarm = pool.Spawn(prefab, null, Vector3.zero).GetComponent<Alarm>();
		alarm.StartAlert();
		var alert = Host.Get<Transform>(alarm, "alert");
		Assert.Equal(alarm.transform, alert.parent);
		// One and a half seconds of frames lets the alert run out and the alarm's animation fall
		// back to Inactive.
		Engine.Frames(1.5f);
		Assert.Equal("Inactive", alarm.GetComponent<AnimationController>().State);
		// The alert is restarted so that the despawn below has a live alert and a running timer to
		// reset.
		alarm.StartAlert();
		pool.Despawn(alarm.transform);
		Assert.False(alert.gameObject.activeSelf);
		Assert.Null(Host.Get<Transform>(alarm, "alert"));
		Assert.False(Host.Get<Timer>(alarm, "activeTimer").Started);
	}

	[Fact]
	public void BarricadeBreakDisablesCollidersAndShowsEffect()
	{
		var barricade = PropScenes.BuildBarricade();
		barricade.Break();
		Assert.All(Host.Get<BoxCollider2D[]>(barricade, "colliders"), c => Assert.False(c.enabled));
		Assert.True(Host.Get<GameObject>(barricade, "effect").activeSelf);
	}

	[Fact]
	public void BarrelRewardsOnlyZombiesAndOnlyOnce()
	{
		var selector = ComponentSingleton<MutationSelector>.Instance;
		// DnaMax is raised to 100 so that it stays above the 10 the barrel awards.
		selector.DnaMax = 100;
		var receiver = PropScenes.BuildBarricade();
		var barrel = PropScenes.BuildBarrel(receiver, 10);
		barrel.SendMessage("OnTriggerEnter2D", PropScenes.Toucher("human", Tag.Vip));
		Assert.Equal(0, selector.Dna);
		var zombie = PropScenes.Toucher("zombie", Tag.Zombie);
		barrel.SendMessage("OnCollisionEnter2D", new Collision2D(zombie));
		// The zombie touches the barrel both by collision and by trigger, yet Dna ends at 10, so
		// the reward is paid once. The barrel also breaks its receiver, whose first collider goes
		// off.
		barrel.SendMessage("OnTriggerEnter2D", zombie);
		Assert.Equal(10, selector.Dna);
		Assert.Equal("Reward", barrel.AnimationController.State);
		Assert.True(barrel.GetComponent<Rigidbody2D>().isKinematic);
		Assert.False(Host.Get<Collider2D>(barrel, "trigger").enabled);
		Assert.False(Host.Get<BoxCollider2D[]>(receiver, "colliders")[0].enabled);
	}

	[Fact]
	public void TimerCompletesOnceAfterItsDuration()
	{
		var timer = new Timer();
		Assert.True(timer.IsCompleteOrStopped());
		timer.Start(1f);
		Assert.False(timer.IsComplete());
		Engine.Frames(1f);
		Assert.True(timer.IsComplete());
		// Completion is reported once, because the second call sees a stopped timer.
		Assert.False(timer.IsComplete());
		Assert.False(timer.Started);
	}

	[Fact]
	public void PoolReusesDespawnedCopiesAndBroadcasts()
	{
		var prefab = Engine.Prefab("counter");
		prefab.AddComponent<SpawnCounter>();
		var pool = ComponentSingleton<GamePoolManager>.Instance;
		var first = pool.Spawn(prefab.transform, null, new Vector3(1, 2, 0));
		Assert.Equal(1, first.GetComponent<SpawnCounter>().spawned);
		Assert.Equal(new Vector3(1, 2, 0), first.position);
		pool.Despawn(first);
		Assert.False(first.gameObject.activeSelf);
		Assert.Equal(1, first.GetComponent<SpawnCounter>().despawned);
		Assert.Same(first, pool.Spawn(prefab.transform, null, Vector3.zero));
		// The first copy is active again, so another spawn has to create a new one.
		Assert.NotSame(first, pool.Spawn(prefab.transform, null, Vector3.zero));
		Assert.Equal(2, first.GetComponent<SpawnCounter>().spawned);
	}

	private class SpawnCounter : MonoBehaviour
	{
		public int spawned;
		public int despawned;

		private void OnSpawned()
		{
			spawned++;
		}

		private void OnDespawned()
		{
			despawned++;
		}
	}
}
