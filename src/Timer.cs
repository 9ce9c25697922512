/*
 * A serializable timer polled against Time.time. IsComplete stops the timer when it fires, so it
 * reports true once per run. Being a struct, it changes only the copy a method is called on.
 */
using DG.Tweening;
using System;
using UnityEngine;

[Serializable]
public struct Timer
{
	public float Duration;
	private float startTime;

	public bool Started { get; private set; }

	public void Start()
	{
		startTime = Time.time;
		Started = true;
	}

	public void Start(float duration)
	{
		Duration = duration;
		Start();
	}

	public void Stop()
	{
		Started = false;
	}

	public void Update()
	{
		IsComplete();
	}

	public bool IsComplete()
	{
		// Duration 2 started at time 10 gives true once at 12 or later, then false.
		if (Started && Time.time >= startTime + Duration)
		{
			Stop();
			return true;
		}

		return false;
	}

	public static Tween DelayedCall(float delay, TweenCallback callback)
	{
		// Tweens a dummy value from 0 to 1 only so that callback fires after delay seconds.
		return DOTween.To(() => 0f, value => { }, 1f, delay).OnComplete(callback);
	}

	public bool IsCompleteOrStopped()
	{
		return !Started || IsComplete();
	}
}
