// Stand-in for the Unity engine's coroutines, yield instructions and AsyncOperation: no registry serves Unity.
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	/// <summary>Waits in game time (scaled by Time.timeScale).</summary>
	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	/// <summary>Waits in unscaled time.</summary>
	public sealed partial class WaitForSecondsRealtime
	{
		internal readonly float seconds;

		public WaitForSecondsRealtime(float time) => seconds = time;
	}

	/// <summary>Resumes after LateUpdate of the frame.</summary>
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// A routine run by the frame loop. Any other yielded value (null, a number, a bool) waits one frame;
	/// a yielded Coroutine, IEnumerator or AsyncOperation waits until it is done.
	/// </summary>
	public sealed partial class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		private readonly IEnumerator routine;
		internal bool done;
		private object wait;
		private int frame;
		private float until;
		private Coroutine waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready(bool endOfFrame)
		{
			if (done || endOfFrame != wait is WaitForEndOfFrame)
				return false;
			switch (wait)
			{
				case WaitForEndOfFrame _: return frame <= Time.frameCount;
				case WaitForSeconds _: return Time.frameCount > frame && Time.time >= until;
				case WaitForSecondsRealtime _: return Time.frameCount > frame && Time.realtimeSinceStartup >= until;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > frame;
			}
		}

		internal void Advance()
		{
			while (!done)
			{
				if (owner == null)
				{
					done = true;
					return;
				}
				bool more;
				try
				{
					more = routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (done)
					return;
				if (!more)
				{
					done = true;
					if (waiter != null && waiter.wait == this)
						waiter.Advance();
					return;
				}
				wait = routine.Current;
				if (wait is IEnumerator nested)
					wait = owner.StartCoroutine(nested);
				// A wait for the end of frame started outside the frame, or at its end, is for the next frame's end.
				frame = wait is WaitForEndOfFrame && (!EngineHost.inStep || EngineHost.inEndOfFrame) ? Time.frameCount + 1 : Time.frameCount;
				until = wait is WaitForSeconds s ? Time.time + s.seconds : wait is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0f;
				if (!(wait is Coroutine c))
					return;
				if (!c.done)
				{
					c.waiter = this;
					return;
				}
			}
		}
	}

	/// <summary>An operation that completes on a later frame; completed handlers added after it is done run at once.</summary>
	public partial class AsyncOperation : YieldInstruction
	{
		private Action<AsyncOperation> onCompleted;

		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		public event Action<AsyncOperation> completed
		{
			add
			{
				if (isDone)
					value(this);
				else
					onCompleted += value;
			}
			remove => onCompleted -= value;
		}

		/// <summary>Marks the operation done and raises completed (main thread only).</summary>
		internal void SetDone()
		{
			if (isDone)
				return;
			isDone = true;
			progress = 1f;
			var handlers = onCompleted;
			onCompleted = null;
			handlers?.Invoke(this);
		}
	}
}
