// Stand-in for DOTween's extension methods (settings, control, and the Unity shortcuts): no registry serves DOTween.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static partial class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}

		/// <summary>
		/// updateType is ignored in this stub. DOTween uses it to choose the update loop the tween
		/// runs in.
		/// </summary>
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
		{
			t.isIndependentUpdate = isIndependentUpdate;
			return t;
		}
	}

	public static partial class TweenExtensions
	{
		/// <summary>Jumps to the end (one pass for endless loops), fires OnComplete and kills the tween.</summary>
		public static void Complete(this Tween t)
		{
			// An endless loop jumps one pass and ends here. DOTween's Complete has no effect on
			// such tweens.
			if (t == null || !t.active)
			{
				return;
			}
			t.Goto(t.FullDuration);
			t.Kill();
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null)
			{
				return;
			}
			if (complete)
			{
				t.Complete();
			}
			t.active = false;
			DOTween.Remove(t);
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && t.active;
		}
	}

	public static partial class ShortcutExtensions
	{
		private static Vector3 Lerp(Vector3 a, Vector3 b, float f)
		{
			return a + (b - a) * f;
		}

		private static readonly System.Random random = new System.Random();

		/// <summary>The end angles nearest the start, so each axis turns the short way.</summary>
		private static Vector3 Fast(Vector3 from, Vector3 to)
		{
			return new Vector3(from.x + Turn(to.x - from.x), from.y + Turn(to.y - from.y), from.z + Turn(to.z - from.z));
		}

		private static float Turn(float d)
		{
			d %= 360f;
			return d > 180f ? d - 360f : d < -180f ? d + 360f : d;
		}

		private static float Wave(float f, int vibrato)
		{
			return (float)Math.Sin(f * vibrato * Math.PI) * (1f - f);
		}

		private static float Jitter()
		{
			return (float)(random.NextDouble() * 2 - 1);
		}

		internal static Tweener To(object target, float duration, Func<Action<float>> begin)
		{
			return DOTween.Add(new Tweener(target, duration, begin));
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localScale;
				return f => target.localScale = Lerp(s, endValue, f);
			});
		}

		/// <summary>
		/// snapping is ignored in this stub. DOTween rounds the values to whole numbers when it is
		/// set.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.position;
				return f => target.position = Lerp(s, endValue, f);
			});
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localPosition;
				return f => target.localPosition = Lerp(s, endValue, f);
			});
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.eulerAngles;
				Vector3 e = mode == RotateMode.Fast ? Fast(s, endValue) : endValue;
				return f => target.eulerAngles = Lerp(s, e, f);
			});
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localEulerAngles;
				Vector3 e = mode == RotateMode.Fast ? Fast(s, endValue) : endValue;
				return f => target.localEulerAngles = Lerp(s, e, f);
			});
		}

		/// <summary>Swings towards the punch and back, fading out, and ends at the start scale.</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localScale;
				return f => target.localScale = s + punch * Wave(f, vibrato);
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localEulerAngles;
				return f => target.localEulerAngles = s + punch * Wave(f, vibrato);
			}).SetEase(Ease.Linear);
		}

		/// <summary>Random offsets within strength that fade out, ending at the start position.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return To(target, duration, () =>
			{
				Vector3 s = target.localPosition;
				return f => target.localPosition = f >= 1f ? s : s + new Vector3(strength.x * Jitter(), strength.y * Jitter(), strength.z * Jitter()) * (fadeOut ? 1f - f : 1f);
			}).SetEase(Ease.Linear);
		}

		public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
		{
			return To(target, duration, () =>
			{
				float s = target.fieldOfView;
				return f => target.fieldOfView = s + (endValue - s) * f;
			});
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
		{
			return To(target, duration, () =>
			{
				float s = target.GetFloat(property);
				return f => target.SetFloat(property, s + (endValue - s) * f);
			});
		}

		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			return Complete(target);
		}

		public static int DOComplete(this Material target, bool withCallbacks = false)
		{
			return Complete(target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		private static int Complete(object target)
		{
			var found = DOTween.Find(target);
			found.ForEach(t => t.Complete());
			return found.Count;
		}
	}

	public static partial class DOTweenModuleUI
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.To(target, duration, () =>
			{
				Vector2 s = target.anchoredPosition;
				return f => target.anchoredPosition = s + (endValue - s) * f;
			});
		}
	}
}
