// Stand-in for DOTween (DG.Tweening), the tweening library. As DOTween does, a component on a "[DOTween]" object
// advances the tweens in its Update, so they move with the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		InOutQuad
	}

	public class Tween
	{
		internal Func<float> getter;
		internal Action<float> setter;
		internal float start, end, duration, elapsed;
		internal bool speedBased, started, killed;
		/// <summary>
		/// With no SetEase, this stub runs linearly, whereas DOTween's default ease is OutQuad.
		/// Only Linear and InOutQuad exist here.
		/// </summary>
		internal Ease ease;
		internal TweenCallback onUpdate, onComplete;

		public Tween SetSpeedBased(bool isSpeedBased = true)
		{
			speedBased = isSpeedBased;
			return this;
		}

		public Tween SetEase(Ease value)
		{
			ease = value;
			return this;
		}

		public Tween OnUpdate(TweenCallback callback)
		{
			onUpdate = callback;
			return this;
		}

		public Tween OnComplete(TweenCallback callback)
		{
			onComplete = callback;
			return this;
		}

		internal void Step(float deltaTime)
		{
			if (!started)
			{
				started = true;
				start = getter();
				duration = speedBased ? Math.Abs(end - start) / duration : duration;
			}
			elapsed += deltaTime;
			float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
			setter(start + (end - start) * (ease == Ease.InOutQuad ? (t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t)) : t));
			onUpdate?.Invoke();
			if (t >= 1 && !killed)
			{
				killed = true;
				onComplete?.Invoke();
			}
		}
	}

	public static class DOTween
	{
		public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration)
		{
			var tween = new Tween { getter = getter, setter = setter, end = endValue, duration = duration };
			DOTweenComponent.Add(tween);
			return tween;
		}
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween tween, bool complete = false)
		{
			if (tween != null && !tween.killed)
			{
				tween.killed = true;
				if (complete)
				{
					tween.setter(tween.end);
					tween.onComplete?.Invoke();
				}
			}
		}
	}

	internal class DOTweenComponent : MonoBehaviour
	{
		private static DOTweenComponent instance;
		private readonly List<Tween> tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (instance == null)
			{
				instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
			}
			instance.tweens.Add(tween);
		}

		private void Update()
		{
			foreach (var tween in tweens.ToArray())
			{
				if (!tween.killed)
				{
					tween.Step(Time.deltaTime);
				}
			}
			tweens.RemoveAll(t => t.killed);
		}
	}
}
