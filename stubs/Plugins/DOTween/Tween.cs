// Stand-in for DOTween's tweens, sequences and their enums: no registry serves DOTween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	/// <summary>
	/// This stub has only six eases, against DOTween's many. Any value Evaluate does not list,
	/// Unset included, eases as OutQuad.
	/// </summary>
	public enum Ease { Unset, Linear, OutQuad, OutBack, InOutExpo, InOutElastic }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast, FastBeyond360 }
	public enum UpdateType { Normal, Late, Fixed, Manual }

	public delegate void TweenCallback();

	/// <summary>
	/// A tween's state is its position in time (delay, then loops of duration); Goto applies the value
	/// for a position and fires OnComplete when the end is first reached.
	/// </summary>
	public abstract partial class Tween
	{
		internal object target;
		internal float delay;
		internal float duration;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal bool isIndependentUpdate;
		internal bool active = true;
		internal bool completed;
		internal float position;
		internal TweenCallback onComplete;
		private Action<float> apply;

		/// <summary>Reads the start values (when the tween starts, after its delay) and returns the setter for an eased 0..1.</summary>
		internal abstract Action<float> Begin();

		internal float FullDuration
		{
			get { return delay + duration * Math.Max(loops, 1); }
		}

		internal void Goto(float p)
		{
			position = p;
			if (p < delay)
			{
				return;
			}
			if (apply == null)
			{
				apply = Begin();
			}
			float t = p - delay;
			float f = 1f;
			bool done = true;
			if (duration > 0f)
			{
				double n = loops < 0 ? double.MaxValue : Math.Max(loops, 1);
				double i = Math.Min(Math.Floor(t / duration), n - 1);
				f = (float)Math.Min((t - i * duration) / duration, 1.0);
				done = loops >= 0 && t >= duration * n;
				if (loopType == LoopType.Yoyo && i % 2 == 1)
				{
					f = 1f - f;
				}
			}
			apply(Eases.Evaluate(ease, f));
			if (done && !completed)
			{
				completed = true;
				onComplete?.Invoke();
			}
			else if (!done)
			{
				completed = false;
			}
		}
	}

	public partial class Tweener : Tween
	{
		private readonly Func<Action<float>> begin;

		internal Tweener(object target, float duration, Func<Action<float>> begin)
		{
			this.target = target;
			this.duration = duration;
			this.begin = begin;
		}

		internal override Action<float> Begin()
		{
			return begin();
		}
	}

	public partial class Sequence : Tween
	{
		private readonly List<Tween> children = new List<Tween>();
		private readonly List<float> starts = new List<float>();

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			DOTween.Remove(t);
			starts.Add(duration);
			children.Add(t);
			duration += t.FullDuration;
			return this;
		}

		internal override Action<float> Begin()
		{
			return f =>
			{
				for (int i = 0; i < children.Count; i++)
				{
					children[i].Goto(f * duration - starts[i]);
				}
			};
		}
	}

	internal static partial class Eases
	{
		internal static float Evaluate(Ease ease, float f)
		{
			switch (ease)
			{
				case Ease.Linear:
					return f;
				case Ease.OutBack:
					f -= 1f;
					return f * f * (2.70158f * f + 1.70158f) + 1f;
				case Ease.InOutExpo:
					if (f <= 0f || f >= 1f)
					{
						return f;
					}
					return f < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * f - 10) : 1f - 0.5f * (float)Math.Pow(2, 10 - 20 * f);
				case Ease.InOutElastic:
					if (f <= 0f || f >= 1f)
					{
						return f;
					}
					f = f * 2f - 1f;
					float wave = (float)Math.Sin((f - 0.1125f) * 2 * Math.PI / 0.45f);
					return f < 0f ? -0.5f * (float)Math.Pow(2, 10 * f) * wave : 0.5f * (float)Math.Pow(2, -10 * f) * wave + 1f;
				default:
					return f * (2f - f);
			}
		}
	}
}
