// Stand-in for DOTween (DG.Tweening), which can't be had here: an alpha tween with a delay, advanced
// each frame by a hidden behaviour on a GameObject kept across level loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate T DOGetter<T>();

	public delegate void DOSetter<T>(T value);

	public static class DOTween
	{
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) => new Tweener(getter, setter, endValue, duration);
	}

	public class Tweener(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
	{
		private float delay;
		private float elapsed;
		private float? startValue;

		public Tweener SetDelay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public Tweener Play()
		{
			TweenRunner.Add(this);
			return this;
		}

		// True once the end value is reached.
		internal bool Advance(float deltaTime)
		{
			elapsed += deltaTime;
			if (elapsed < delay)
			{
				return false;
			}
			Color color = getter();
			startValue ??= color.a;
			float progress = Math.Min(1.0f, (elapsed - delay) / duration);
			color.a = startValue.Value + (endValue - startValue.Value) * progress;
			setter(color);
			return progress >= 1.0f;
		}
	}

	internal class TweenRunner : MonoBehaviour
	{
		private static TweenRunner runner;
		private readonly List<Tweener> tweens = new List<Tweener>();

		internal static void Add(Tweener tweener)
		{
			if (runner == null)
			{
				GameObject gameObject = new GameObject("DOTween");
				DontDestroyOnLoad(gameObject);
				runner = gameObject.AddComponent<TweenRunner>();
			}
			runner.tweens.Add(tweener);
		}

		private void Update() => tweens.RemoveAll(tweener => tweener.Advance(Time.deltaTime));
	}
}
