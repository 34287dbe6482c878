// Stand-in for the TouchKit gesture library: no touch input here, so a caller (the start or a test) raises gestures.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum TKGestureRecognizerState
{
	Possible,
	Recognized,
	RecognizedAndStillRecognizing,
	FailedOrEnded
}

public static partial class TouchKit
{
	private static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

	public static IReadOnlyList<TKAbstractGestureRecognizer> gestureRecognizers
	{
		get { return recognizers; }
	}

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		recognizers.Add(recognizer);
	}

	public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		recognizers.Remove(recognizer);
	}

	public static void removeAllGestureRecognizers()
	{
		recognizers.Clear();
	}

	/// <summary>Raises a gesture on every added recognizer of type T, in the order they were added,
	/// e.g. Raise&lt;TKTapRecognizer&gt;(r =&gt; r.Tap(point)).</summary>
	public static void Raise<T>(Action<T> gesture) where T : TKAbstractGestureRecognizer
	{
		foreach (TKAbstractGestureRecognizer r in recognizers.ToArray())
		{
			if (r is T t)
			{
				gesture(t);
			}
		}
	}
}

public abstract partial class TKAbstractGestureRecognizer
{
	public bool enabled = true;
	public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
	protected Vector2 location;

	public Vector2 touchLocation()
	{
		return location;
	}

	public virtual void reset()
	{
		state = TKGestureRecognizerState.Possible;
	}

	/// <summary>Sets the state and location, then raises the event if the recognizer is enabled.</summary>
	protected bool Begin(TKGestureRecognizerState newState, Vector2 at)
	{
		if (!enabled)
		{
			return false;
		}
		state = newState;
		location = at;
		return true;
	}
}

public partial class TKTapRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKTapRecognizer> gestureRecognizedEvent;

	public void Tap(Vector2 at)
	{
		if (Begin(TKGestureRecognizerState.Recognized, at))
		{
			gestureRecognizedEvent?.Invoke(this);
			reset();
		}
	}
}

public partial class TKPanRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPanRecognizer> gestureRecognizedEvent;
	public event Action<TKPanRecognizer> gestureCompleteEvent;
	public Vector2 deltaTranslation;
	public int maximumNumberOfTouches = 2;

	/// <summary>
	/// minPanDistanceCm is ignored here; TouchKit itself recognizes a pan only after the touch has
	/// moved that far.
	/// </summary>
	public TKPanRecognizer(float minPanDistanceCm = 0.5f)
	{
	}

	public void Pan(Vector2 at, Vector2 delta)
	{
		if (Begin(TKGestureRecognizerState.RecognizedAndStillRecognizing, at))
		{
			deltaTranslation = delta;
			gestureRecognizedEvent?.Invoke(this);
		}
	}

	public void EndPan()
	{
		if (Begin(TKGestureRecognizerState.FailedOrEnded, location))
		{
			gestureCompleteEvent?.Invoke(this);
			reset();
		}
	}
}

public partial class TKPinchRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKPinchRecognizer> gestureRecognizedEvent;
	public event Action<TKPinchRecognizer> gestureCompleteEvent;
	public float deltaScale;
	/// <summary>
	/// Not read by this stub, unlike TouchKit, where a pinch is recognized only once its scale
	/// change passes this amount.
	/// </summary>
	public float minimumScaleDistanceToRecognize;

	public void Pinch(Vector2 at, float delta)
	{
		if (Begin(TKGestureRecognizerState.RecognizedAndStillRecognizing, at))
		{
			deltaScale = delta;
			gestureRecognizedEvent?.Invoke(this);
		}
	}

	public void EndPinch()
	{
		if (Begin(TKGestureRecognizerState.FailedOrEnded, location))
		{
			gestureCompleteEvent?.Invoke(this);
			reset();
		}
	}
}

public partial class TKRotationRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKRotationRecognizer> gestureRecognizedEvent;
	public event Action<TKRotationRecognizer> gestureCompleteEvent;
	public float deltaRotation;
	/// <summary>
	/// Not read by this stub; TouchKit recognizes a rotation only past this amount.
	/// </summary>
	public float minimumRotationToRecognize;

	public void Rotate(Vector2 at, float delta)
	{
		if (Begin(TKGestureRecognizerState.RecognizedAndStillRecognizing, at))
		{
			deltaRotation = delta;
			gestureRecognizedEvent?.Invoke(this);
		}
	}

	public void EndRotate()
	{
		if (Begin(TKGestureRecognizerState.FailedOrEnded, location))
		{
			gestureCompleteEvent?.Invoke(this);
			reset();
		}
	}
}

public partial class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
	public Vector2 startPoint { get; private set; }
	public Vector2 endPoint { get; private set; }

	public void Swipe(Vector2 from, Vector2 to)
	{
		if (Begin(TKGestureRecognizerState.Recognized, to))
		{
			startPoint = from;
			endPoint = to;
			gestureRecognizedEvent?.Invoke(this);
			reset();
		}
	}
}
