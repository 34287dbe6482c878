/*
 * Each time it is enabled, jumps the sibling ScrollRect to the edge picked in the inspector, or
 * leaves it in place for None.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewController : MonoBehaviour {

	public enum MoveTo {
		None,
		Top,
		Bottom,
		Left,
		Right
	}

	private ScrollRect scrollRect;

	[SerializeField]
    private MoveTo onEnableMoveTo;

	void Awake()
    {
		scrollRect = GetComponent<ScrollRect>();
	}

	void OnEnable()
    {
		// Awake has run before the first OnEnable, so a null here means this object has no
		// ScrollRect, and the move is skipped.
		if (scrollRect == null) {
			Debug.Log ("ScrollRect Missing");
			return;
		}
		MoveToScrollPosition(onEnableMoveTo);
	}

	void MoveToScrollPosition(MoveTo moveTo)
    {
		switch (moveTo) 
		{
		    case MoveTo.None:
			    break;
		    case MoveTo.Top:
			    MoveToTop ();
			    break;
		    case MoveTo.Bottom:
			    MoveToBottom ();
			    break;
		    case MoveTo.Left:
			    MoveToLeft ();
			    break;
		    case MoveTo.Right:
			    MoveToRight ();
			    break;
		}
	}

	void MoveToTop()
    {
		// Vertically, normalized 1 is the top and 0 the bottom; horizontally, 0 is left and 1 is
		// right.
		scrollRect.verticalNormalizedPosition = 1;
	}

	void MoveToBottom()
    {
		scrollRect.verticalNormalizedPosition = 0;
	}

	void MoveToLeft()
    {
		scrollRect.horizontalNormalizedPosition = 0;
	}

	void MoveToRight()
    {
		scrollRect.horizontalNormalizedPosition = 1;
	}
}
