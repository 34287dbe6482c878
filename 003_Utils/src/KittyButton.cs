/*
 * Implements a clickable UI element that drives an optional Animator through the bools Disabled,
 * Pulsing and Pressed and the trigger Clicked, and fires a UnityEvent plus a click sound on a
 * valid click. A click counts only if the pointer went down on the button and has not left it
 * since; hasExited tracks that. Drags that leave the button are passed up to the parent hierarchy,
 * so an enclosing scroll view can take over. Subclasses hook in through Clicked, OnClick and
 * PlayClick.
 */
using TorvaRa;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KittyButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Last value sent to the animator's Disabled bool, which can differ from interactable after
    /// SetInteractableSilently.
    /// </summary>
    bool visuallyInteractable;
    [SerializeField] bool interactable = true;
    [SerializeField] string overridePressSound = string.Empty;
    [SerializeField] bool pulsing;
    bool temporaryPulse;

    [SerializeField] UnityEvent onClickHandler;
    protected Animator animator;
    /// <summary>
    /// True when no press is in progress on this button; it starts true so a click without a prior
    /// pointer down is ignored.
    /// </summary>
    bool hasExited = true;
    bool dragging;

    [SerializeField] private Image highlight;
    [SerializeField] private bool canRotateHightlight;

    public bool Interactable
    {
        get { return interactable; }
        set 
        {
            SetInteractableSilently(value);
            SetInteractableAnimation(value);
        }
    }

    public virtual void SetInteractableSilently (bool value)
    {
        interactable = value;
    }

    public bool VisuallyInteractable
    {
        get { return visuallyInteractable; }
       
    }

    protected void SetInteractableAnimation(bool value)
    {
        visuallyInteractable = value;
        if (animator != null)
        {
            animator.SetBool("Disabled", !value);
        }
    }

    public bool Pulsing
    {
        // The effective state combines the permanent flag and a timed pulse; turning Pulsing off
        // also cancels any timed pulse still running.
        get { return pulsing || TemporaryPulse; }
        set
        {
            pulsing = value;
            if (!pulsing)
            {
                temporaryPulse = false;
            }
            SetPulsingAnimation(value);
        }
    }

    bool TemporaryPulse
    {
        get { return temporaryPulse ; }
        set
        {
            temporaryPulse = value;
            SetPulsingAnimation(Pulsing);
        }
    }

    public void TimedPulse (float time)
    {
        StartCoroutine (TemporaryPulseIE (time));
    }

    System.Collections.IEnumerator TemporaryPulseIE (float time)
    {
        TemporaryPulse = true;
        // Realtime wait, so the pulse lasts the given seconds even when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime (time);
        TemporaryPulse = false;

    }

    protected void SetPulsingAnimation (bool value)
    {
        if (animator != null)
        {
            animator.SetBool("Pulsing", value);
        }
    }

    public UnityEvent OnClickHandler { get { return onClickHandler; } }

    public Image Highlight { 
        get { return highlight; } 
    }

    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
        visuallyInteractable = interactable;
    }

    protected virtual void Start()
    {
      
    }

    protected virtual void OnEnable()
    {
        // Pushes the cached state back into the animator each time the object is enabled.
        SetInteractableAnimation(visuallyInteractable);
        SetPulsingAnimation(Pulsing);
    }
    protected virtual void OnDisable()
    {
        // A deactivated object's coroutines stop, so the pending reset in TemporaryPulseIE may
        // never run; the flag is cleared here instead.
        temporaryPulse = false;
        Reset();
    }

    private void Update()
    {
        if (canRotateHightlight && highlight != null)
        {
            // Turns the highlight 50 degrees per second of unscaled time, one full turn every 7.2
            // seconds.
            highlight.transform.Rotate (0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    protected void Reset()
    {
        hasExited = true;
        dragging = false;
    }

    void IPointerDownHandler. OnPointerDown(PointerEventData eventData)
    {
        if (Interactable)
        {
            if (animator != null)
                animator.SetBool("Pressed", true);
        }

        hasExited = false;
    }

    void IPointerUpHandler. OnPointerUp (PointerEventData eventData)
    {
        if (Interactable && !hasExited)
        {
            if (animator != null)
                animator.SetBool("Pressed", false);
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (hasExited)
        {
            return;
        }

        // The pointer left mid-drag: a synthetic pointer down and begin drag are sent to the
        // parent so it starts its own drag from here.
        if (dragging && transform.parent != null)
        {
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler); 
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler); 
        }
        if (Interactable)
        {
            if (animator != null)
                animator.SetBool("Pressed", false);
        }
        hasExited = true;
    }

    void IPointerClickHandler. OnPointerClick(PointerEventData eventData)
    {
        if (Interactable && !hasExited)
        {
            // Marks the press consumed so the same press cannot click twice.
            hasExited = true;
            Clicked(eventData);
        }
    }

    protected virtual void Clicked(PointerEventData eventData)
    {
        OnClick();
    }

    protected virtual void OnClick()
    {
        if (onClickHandler != null)
            onClickHandler.Invoke();

        PlayClick();
    }

    protected virtual void PlayClick()
    {
        if (string.IsNullOrEmpty(overridePressSound))
        {
            MKAudioManager.Play("ButtonClick", "Sounds", false, 1f, -1f);
        }
        else
        {
            // An override is expected as group/clip, so UI/Pop plays clip Pop from group UI; any
            // other shape plays no sound, though the Clicked trigger still fires.
            string[] split = overridePressSound.Split('/');
            if (split.Length == 2)
            {
                string group = split[0];
                string clip = split[1];
                MKAudioManager.Play(clip, group, false, 1f, -1f);
            }
        }        
        if (animator != null)
            animator.SetTrigger("Clicked");
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        // Only forwarded when the pointer is already outside; a drag that starts on the button
        // stays local until OnPointerExit hands it over.
        if (hasExited && transform.parent != null)
        {
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler); 
        }
        dragging = true;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (hasExited && transform.parent != null)
        {
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        if (hasExited && transform.parent != null)
        {
            UnityEngine.EventSystems.ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
        }
        dragging = false;
    }
}
