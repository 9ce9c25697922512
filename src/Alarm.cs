/*
 * Shows a pooled alert marker under the object when the alarm starts and removes it when it stops.
 * With a positive duration, a timer runs and Update sets the animation inactive once it completes.
 * When the alarm is despawned, ResetAlarm restores its saved state.
 */
using DG.Tweening;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[SerializeInEditor]
public class Alarm : BaseComponent
{
	[SerializeField]
	[SerializeInEditor]
	private bool playAlert = true;
	[SerializeField]
	private ActivableAnimationController animation;
	[SerializeField]
	private Transform alertPrefab;
	[SerializeField]
	[SerializeInEditor]
	private float duration;

	private Timer activeTimer;
	
	private Transform alert;

	public void StartAlert()
	{
		if (playAlert)
		{
			// Only one alert exists at a time, so calling StartAlert again while one is showing
			// reuses it.
			if (alert == null)
			{
				var gamePoolManager = ComponentSingleton<GamePoolManager>.Instance;
				// Spawned as a child of this transform, 0.1 units below its origin.
				alert = gamePoolManager.Spawn(alertPrefab, transform, new Vector3(0, -0.1f, 0));
			}
		}

		if (duration > 0)
		{
			activeTimer.Start(duration);
		}
	}

	public void Update()
	{
		if (activeTimer.IsComplete())
		{
			animation.SetInactive();
		}
	}

	public void StopAlert()
	{
		if (playAlert)
		{
			activeTimer.Stop();
			
			if (alert != null)
			{
				var pool = ComponentSingleton<GamePoolManager>.Instance;
				pool.Despawn(alert);
				// Cleared so the next StartAlert spawns a fresh alert.
				alert = null;
			}
		}
	}

	private void OnDespawned()
	{
		this.Reset<ResetAlarm, Alarm>();
	}

	public override IResetComponent<BaseComponent> Save() 
	{
		var resetComponent = new ResetAlarm();
		resetComponent.Save(this);
		
		return resetComponent;
	}

	protected class ResetAlarm : ResetBaseComponent, IResetComponent<Alarm>
	{
		public void Save(Alarm component)
		{
			base.Save(component);
		}

		public void Reset(Alarm component)
		{
			base.Reset(component);
			// The pooled alert is only forgotten here, not despawned, and the timer is stopped so
			// Update does not set the animation inactive again.
			component.alert = null;
			component.activeTimer.Stop();
		}
	}
}
