// Stand-in for DOTween's DOTween class: tweens advance from one hidden object's Update each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class DOTween
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static DOTweenComponent runner;

		public static void Init()
		{
			EnsureRunner();
		}

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Add(new Tweener(null, duration, () =>
			{
				Color c = getter();
				float a = c.a;
				return f =>
				{
					c.a = a + (endValue - a) * f;
					setter(c);
				};
			}));
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			List<Tween> found = Find(targetOrId);
			foreach (Tween t in found)
			{
				if (complete)
				{
					t.Complete();
				}
				t.Kill();
			}
			return found.Count;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			return Find(targetOrId).Count > 0;
		}

		internal static T Add<T>(T t) where T : Tween
		{
			EnsureRunner();
			tweens.Add(t);
			return t;
		}

		internal static void Remove(Tween t)
		{
			tweens.Remove(t);
		}

		internal static List<Tween> Find(object target)
		{
			return tweens.FindAll(t => t.active && ReferenceEquals(t.target, target));
		}

		private static void EnsureRunner()
		{
			if (runner != null)
			{
				return;
			}
			// A new runner means the old one's world was torn down, and its tweens with it.
			tweens.Clear();
			GameObject go = new GameObject("[DOTween]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<DOTweenComponent>();
		}

		internal static void Tick(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active)
				{
					continue;
				}
				// Safe mode: a tween whose target was destroyed (as by a scene load) is killed without its callbacks.
				if (t.target is UnityEngine.Object target && target == null)
				{
					t.Kill();
					continue;
				}
				t.Goto(t.position + (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime));
				if (t.loops >= 0 && t.position >= t.FullDuration)
				{
					t.Kill();
				}
			}
		}
	}

	internal partial class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Tick(Time.deltaTime, Time.unscaledDeltaTime);
		}
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Core
{
	/// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
	internal partial class Placeholder
	{
	}
}
