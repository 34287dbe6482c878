/*
 * Runs one placed piece of furniture that kitties walk to and play animations on. A capped list of
 * kitties is kept current by the availability checks and by the walk, begin, complete and purge
 * calls, and a kitty can be bumped out when its walk can be cancelled. Each interaction advances a
 * cycle index that picks both the animator variant and the sound, and pays XP that shrinks through
 * a decay table to zero, after which a saved timestamp starts a cooldown that Update uses to
 * restore full XP. Visuals cover scale-in and hiding, transparency fades by shader swap, and a
 * pulse done by reparenting under a scaling anchor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TorvaRa;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;

public class FurnitureItem : MonoBehaviour, IDragHandler
{
    /// <summary>
    /// Capacity checked by IsAvailable, IsAvailableForDrop and AddKittyInteraction; with the
    /// default of 1, a second kitty gets in only by displacing one whose walk can be cancelled.
    /// </summary>
    [SerializeField] int maxNumberKitties = 1;

    /// <summary>
    /// Kitties walking to or using this item; entries can become null when a kitty is destroyed, so
    /// the availability getters filter them out before counting.
    /// </summary>
    [SerializeField] List<KittyController> currentKittiesUsingProp;

    Material furnitureMat;
    /// <summary>
    /// Lets SetTransparent skip a request for the state already applied, so fades are not restarted
    /// on every call.
    /// </summary>
    bool isTransparent = false;

    [Header("Pulse Parameters")]
    [SerializeField] Transform pulseAnchor;
    /// <summary>
    /// Supplies the period, amplitude and curve that PulseFurniture samples each frame.
    /// </summary>
    [SerializeField] PulseProfile pulseConfig;

    [Header("Animation Positions")]
    [SerializeField] Transform animationOffsetAnchor;
    [SerializeField] Transform entryPosition;
    [SerializeField] Transform dropPosition;
    [SerializeField] Transform exitPosition;

    [Header("Animation Triggers")]
    [SerializeField] string dropTrigger;
    [SerializeField] string walkUpTrigger;
    [SerializeField] string sleepingTrigger;

    [Header("Audio")]
    [SerializeField] FurnitureAudio[] dropAudio;
    [SerializeField] FurnitureAudio[] walkupAudio;

    [Header("Placement")]
    [SerializeField] BoxCollider furnitureBuffer;

    ShopFurnitureItem data;

    [SerializeField] string propCycleParameterName = string.Empty;
    [SerializeField] int totalPropCycles;
    /// <summary>
    /// Index into the animator's cycle parameter and into the audio arrays; InteractionBegan
    /// advances it and wraps it below totalPropCycles.
    /// </summary>
    int currentPropCycle = 0;

    Animator animator;

    int placed = 0;

    /// <summary>
    /// One-shot override: the next InteractionBegan uses cycle 1 and then clears this flag.
    /// </summary>
    bool forceToUseAnimationB = false;

    /// <summary>
    /// Joined with the item id to form the prefs key for the decay timestamp, so each furniture
    /// type keeps its own cooldown.
    /// </summary>
    private const string lastInteractionDatePref = "FurnitureItem_LastInteraction_";

    public ObservablePrefDateTime LastInteractionDate;

    /// <summary>
    /// -1 means decay has not started; AddInteraction increments before indexing, so the first
    /// interaction reads DecayXP[0]. A value at or past the table length means XP is used up.
    /// </summary>
    int interactionCount = -1;

    Renderer[] renderers;
    Collider[] colliders;

    /// <summary>
    /// Last state applied by SetRenderersActive; it gates the scale tween and TriggerAudio.
    /// </summary>
    bool renderersEnabled;

    Coroutine pulseRoutine = null;

    /// <summary>
    /// Sources started by PlayAudio; Update drops the ones that have stopped playing.
    /// </summary>
    List<AudioSource> activeAudio = null;
    bool audioPaused = false;

    NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// Compacts the list by removing destroyed kitties, then reports whether there is room below
    /// maxNumberKitties, so reading this getter rewrites the list.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            currentKittiesUsingProp = currentKittiesUsingProp.Where(x => x != null).ToList();
            if (currentKittiesUsingProp.Count < maxNumberKitties)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Stricter check used before a drop: besides destroyed entries, it evicts kitties that are no
    /// longer walking to or animating on a prop, and kitties whose current prop is another item.
    /// When the item is still full, it answers true if any remaining kitty's prop walk can be
    /// cancelled, matching the swap AddKittyInteraction performs.
    /// </summary>
    public bool IsAvailableForDrop
    {
        get
        {
            currentKittiesUsingProp = currentKittiesUsingProp.Where(x => x != null).ToList();
            // Iterates backward so RemoveAt does not shift the entries still to be checked.
            for (int x = currentKittiesUsingProp.Count - 1; x >= 0; x--)
            {
                bool isNotValid = currentKittiesUsingProp[x].CurrentAction != KittyController.CurrentActions.RunningPropAnim && currentKittiesUsingProp[x].CurrentAction != KittyController.CurrentActions.WalkingToProp;
                bool isOccupied = currentKittiesUsingProp[x].CurrentProp != null && currentKittiesUsingProp[x].CurrentProp != this;

                if (currentKittiesUsingProp[x] == null || isNotValid || isOccupied)
                {
                    currentKittiesUsingProp.RemoveAt(x);
                }
            }

            if (currentKittiesUsingProp.Count < maxNumberKitties)
            {
                return true;
            }
            else
            {
                foreach (KittyController kc in currentKittiesUsingProp)
                {
                    if (kc.CanKittyPropWalkBeCancelled(0.2f))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public Transform AnimationOffsetAnchor
    {
        get
        {
            // Falls back to the item's own transform when no anchor is assigned, so callers always
            // get a transform.
            return (animationOffsetAnchor == null ? this.transform : animationOffsetAnchor);
        }
    }

    public Transform EntryPosition
    {
        get
        {
            return entryPosition;
        }
    }

    public Transform DropPosition
    {
        get
        {
            return dropPosition;
        }
    }

    public Transform ExitPosition
    {
        get
        {
            return exitPosition;
        }
    }

    public string DropTrigger
    {
        get
        {
            return dropTrigger;
        }
    }

    public string WalkUpTrigger
    {
        get
        {
            return walkUpTrigger;
        }
    }

    public string SleepingTrigger
    {
        get
        {
            return sleepingTrigger;
        }
    }

    public BoxCollider FurnitureBuffer
    {
        get
        {
            return furnitureBuffer;
        }
    }

    public ShopFurnitureItem Data
    {
        get
        {
            return data;
        }
        set
        {
            // Assigning data also loads the saved decay timestamp and placed count; XPDecay reads
            // LastInteractionDate once XP is used up, which needs Data set first.
            data = value;
            SetInteractionDate();
        }
    }

    public string PropCycleParameterName
    {
        get
        {
            return propCycleParameterName;
        }
        set
        {
            propCycleParameterName = value;
        }
    }

    public int CurrentPropCycle
    {
        get
        {
            return currentPropCycle;
        }
        set
        {
            currentPropCycle = value;
        }
    }

    public int InteractionCount
    {
        get
        {
            return interactionCount;
        }
    }

    public int Placed
    {
        get
        {
            return placed;
        }
        set
        {
            placed = value;
        }
    }

    public bool ForceToUseAnimationB
    {
        get
        {
            return forceToUseAnimationB;
        }
        set
        {
            forceToUseAnimationB = value;
        }
    }

    /// <summary>
    /// Fetches the obstacle component on first use and caches it.
    /// </summary>
    NavMeshObstacle NavMeshObstacle
    {
        get
        {
            if (navMeshObstacle == null)
            {
                navMeshObstacle = GetComponent<NavMeshObstacle>();
            }
            return navMeshObstacle;
        }
    }

    void Awake()
    {
        currentKittiesUsingProp = new List<KittyController>();
        animator = GetComponent<Animator>();
        renderers = GetComponentsInChildren<Renderer>();
    }

    /// <summary>
    /// Ends the XP cooldown: once ResetXPDuration minutes have passed since the saved timestamp, it
    /// writes DateTime.MaxValue back and returns the count to -1, so the next interaction pays
    /// decay step 0 again. For example, with a 60-minute duration and a stamp 61 minutes old, the
    /// next frame resets the item.
    /// </summary>
    private void Update()
    {
        if (LastInteractionDate == null)
        {
            return;
        }

        // DateTime.MaxValue marks that no cooldown is running; subtracting it from now would give
        // a negative span.
        if (LastInteractionDate.Value == DateTime.MaxValue)
        {
            return;
        }

        TimeSpan span = DateTime.Now - LastInteractionDate.Value;

        double minutes = span.TotalMinutes;

        if (minutes >= PlayerDataManager.Instance.Furniture.ResetXPDuration)
        {
            LastInteractionDate.Value = DateTime.MaxValue;
            interactionCount = -1;
            return;
        }

        if (activeAudio != null && activeAudio.Count > 0 && !audioPaused)
        {
            // Walks backward so removing finished sources keeps the remaining indices valid.
            for (int x = activeAudio.Count - 1; x >= 0; x--)
            {
                if (!activeAudio[x].isPlaying)
                {
                    activeAudio.RemoveAt(x);
                }
            }
        }
    }

    /// <summary>
    /// Disabling and re-enabling the obstacle makes it rebuild against the current transform; it
    /// runs after the scale-in tween finishes.
    /// </summary>
    void ResetNavMeshObstacle()
    {
        if (NavMeshObstacle != null)
        {
            NavMeshObstacle.enabled = false;
            NavMeshObstacle.enabled = true;
        }
    }

    /// <summary>
    /// Shows or hides the item with a 0.2 second scale tween, only when the state actually changes,
    /// and switches the animator, every child collider and every renderer GameObject to match.
    /// Renderers whose name contains ShadowWall are deactivated whichever state is requested.
    /// </summary>
    public void SetRenderersActive(bool active)
    {
        if (renderersEnabled != active)
        {
            if (active)
            {
                // Starts from zero scale so the item grows in; the obstacle is reset only after it
                // reaches full size.
                transform.localScale = Vector3.zero;
                transform.DOScale(Vector3.one, 0.2f).OnComplete(ResetNavMeshObstacle);
            }
            else
            {
                transform.localScale = Vector3.one;
                transform.DOScale(Vector3.zero, 0.2f);
            }
        }

        if (animator != null)
        {
            animator.enabled = active;
        }

        if (renderers == null)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
        }


        if (colliders == null)
        {
            // Passing true includes inactive children, so colliders on hidden objects are still
            // found when showing again.
            colliders = GetComponentsInChildren<Collider>(true);
        }

        if (colliders == null)
        {
            return;
        }

        foreach (Collider collider in colliders)
        {
            if (collider != null)
            {
                collider.enabled = active;
            }
        }

        if (renderers == null)
        {
            return;
        }

        foreach (Renderer renderer in renderers)
        {
            if (renderer.name.Contains("ShadowWall"))
            {
                renderer.gameObject.SetActive(false);
            }
            else
            {
                renderer.gameObject.SetActive(active);
            }
        }

        renderersEnabled = active;
    }

    /// <summary>
    /// Reads the saved timestamp for this item id, defaulting to MaxValue. A future value, the
    /// default included, means no cooldown, so the count starts at -1; a past value means XP was
    /// used up, so the count starts at the table length and interactions pay 0 until Update resets
    /// it.
    /// </summary>
    void SetInteractionDate()
    {
        LastInteractionDate = new ObservablePrefDateTime(lastInteractionDatePref + Data.ItemId, DateTime.MaxValue);

        interactionCount = LastInteractionDate.Value > DateTime.Now ? -1 : PlayerDataManager.Instance.Furniture.DecayXP.Length;

        placed = Data.GetCount();
    }

    /// <summary>
    /// Returns the XP to award for one interaction after decay. Example: with DecayXP {1, 0.5,
    /// 0.25} and xp 10, successive calls return 10, 5, 3 (the ceiling of 2.5), then 0.
    /// </summary>
    public int AddInteraction(int xp)
    {
        interactionCount++;

        return XPDecay(xp);
    }

    int XPDecay(int xp)
    {
        if (interactionCount < PlayerDataManager.Instance.Furniture.DecayXP.Length)
        {
            return Mathf.CeilToInt(xp * PlayerDataManager.Instance.Furniture.DecayXP[interactionCount]);
        }
        else
        {
            // Only the first interaction past the table stamps the time and starts the cooldown
            // Update watches; later ones keep that stamp.
            if (LastInteractionDate.Value > DateTime.Now)
            {
                LastInteractionDate.Value = System.DateTime.Now;
            }

            return 0;
        }
    }

    /// <summary>
    /// Registers a kitty heading to this item without a capacity check, unlike AddKittyInteraction.
    /// </summary>
    public void KittyWalkingToProp(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null)
        {
            return;
        }

        currentKittiesUsingProp.Add(kitty);
    }

    /// <summary>
    /// Starts an interaction: it stops pulsing, advances the cycle, registers the kitty for types
    /// other than WalkUp and fires animator triggers. Example: with totalPropCycles 3 and cycle 2,
    /// the increment gives 3, which wraps to 0; with totalPropCycles 0 or 1 the cycle stays 0.
    /// </summary>
    public void InteractionBegan(KittyController kitty, PropInteractionTypes interactionType)
    {
        if (kitty == null)
        {
            return;
        }

        // stop pulse feedback
        SetPulsing(false);

        currentPropCycle++;
        if (currentPropCycle >= totalPropCycles)
        {
            currentPropCycle = 0;
        }

        // Applied after the wrap, so the forced value 1 is used as is.
        if (forceToUseAnimationB)
        {
            forceToUseAnimationB = false;
            currentPropCycle = 1;
        }

        if (interactionType != PropInteractionTypes.WalkUp)
        {
            AddKittyInteraction(kitty);
        }

        if (animator != null)
        {
            // Idle is always triggered; Drop and WalkUp add their own trigger, while Sleep fires
            // Idle alone. These literal trigger names are used, not the serialized trigger fields.
            animator.SetInteger(propCycleParameterName, currentPropCycle);
            animator.SetTrigger("Idle");

            if (interactionType == PropInteractionTypes.Drop)
            {
                animator.SetTrigger("Drop");
            }
            else if (interactionType == PropInteractionTypes.WalkUp)
            {
                animator.SetTrigger("WalkUp");
            }
        }
    }

    /// <summary>
    /// Adds the kitty while below capacity; when full it evicts the first kitty whose prop walk can
    /// be cancelled, puts the new kitty in its place and sends the old one to a random destination.
    /// If none can be cancelled, the new kitty is not added.
    /// </summary>
    public void AddKittyInteraction(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null)
        {
            return;
        }

        if (currentKittiesUsingProp.Count < maxNumberKitties)
        {
            currentKittiesUsingProp.Add(kitty);
        }
        else
        {
            foreach (KittyController kc in currentKittiesUsingProp)
            {
                if (kc.CanKittyPropWalkBeCancelled(0.2f))
                {
                    currentKittiesUsingProp.Remove(kc);
                    currentKittiesUsingProp.Add(kitty);
                    kc.ForceMoveToRandomDestination();
                    // Returning right after changing the list stops the foreach from continuing
                    // over a modified collection, which would throw.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A kitty not in the list leaves it unchanged.
    /// </summary>
    public void InteractionComplete(KittyController kitty)
    {
        if (kitty == null)
        {
            return;
        }

        if (currentKittiesUsingProp == null)
        {
            return;
        }

        if (currentKittiesUsingProp.Count == 0)
        {
            return;
        }

        currentKittiesUsingProp.Remove(kitty);
    }

    public void OnDrag(PointerEventData eventData)
    {
        ItemPlacement.Instance.EditTouchMoved();
    }

    /// <summary>
    /// Plays the drop or walk-up sound for the current cycle, and only while the item is shown. A
    /// cycle with no array entry, or an entry with an empty clip name, plays nothing.
    /// </summary>
    public void TriggerAudio(bool dropped)
    {
        if (!renderersEnabled)
        {
            return;
        }

        FurnitureAudio[] audio = dropped ? dropAudio : walkupAudio;
        if (audio == null || audio.Length == 0 || audio.Length <= currentPropCycle)
        {
            return;
        }

        if (!string.IsNullOrEmpty(audio[currentPropCycle].clipName))
        {
            StartCoroutine(PlayAudio(audio[currentPropCycle]));
        }
    }

    /// <summary>
    /// Waits out the optional delay before playback, then keeps the returned source so Update can
    /// prune it once finished.
    /// </summary>
    IEnumerator PlayAudio(FurnitureAudio audio)
    {
        if (audio.delay > 0f)
        {
            yield return new WaitForSeconds(audio.delay);
        }

        if (activeAudio == null)
        {
            activeAudio = new List<AudioSource>();
        }
        activeAudio.Add(FurnitureAudioHelper.Instance.PlayFurnitureAudio(audio.clipName, transform.position));
    }

    /// <summary>
    /// Tells each live kitty its prop animation ended, passing false, and then empties the list;
    /// RoomFurniture calls this when removing the item.
    /// </summary>
    public void PurgeInteractingKitties()
    {
        if (currentKittiesUsingProp != null && currentKittiesUsingProp.Count > 0)
        {
            for (int x = currentKittiesUsingProp.Count - 1; x >= 0; x--)
            {
                if (currentKittiesUsingProp[x] == null)
                {
                    continue;
                }

                KittyController kitty = currentKittiesUsingProp[x];
                if (kitty != null)
                {
                    kitty.PropAnimComplete(false);
                }
            }
            currentKittiesUsingProp.Clear();
        }
    }

    /// <summary>
    /// A null kitty asks whether anyone is using the item at all.
    /// </summary>
    public bool IsKittyOnFurniture(KittyController kitty)
    {
        if (currentKittiesUsingProp == null)
        {
            return false;
        }

        if (kitty == null)
        {
            return currentKittiesUsingProp.Count > 0;
        }

        return currentKittiesUsingProp.Contains(kitty);
    }

    /// <summary>
    /// True if any registered kitty's personalities value equals the given string exactly.
    /// </summary>
    public bool IsKittyOnFurnitureWithPersonality(string personality)
    {
        if (currentKittiesUsingProp != null)
        {
            for (int x = 0; x < currentKittiesUsingProp.Count; x++)
            {
                if (currentKittiesUsingProp[x].Attributes.personalities == personality)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fades every material between the outline and transparent shaders, matched by shader name;
    /// materials with any other shader are left alone. furniturePlacement picks the placement
    /// variant with its own target alpha and render queue.
    /// </summary>
    public void SetTransparent(bool transparent, bool furniturePlacement = false)
    {
        if (isTransparent == transparent)
            return;

        isTransparent = transparent;

        // Fetched fresh, inactive children included, rather than from the cached array, so hidden
        // parts are faded too.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                if (transparent)
                {
                    if (renderer.materials[i].shader.name == "KittyKeeper/Colour Change + Specular Outline")
                    {
                        if (furniturePlacement)
                        {
                            TweenToTransparentFurniturePlacement(renderer, i);
                        }
                        else
                        {
                            TweenToTransparent(renderer, i);
                        }
                    }
                }
                else if (renderer.materials[i].shader.name == "KittyKeeper/Colour Change + Specular Transparent")
                {
                    TweenToOpaque(renderer, i);
                }
            }
        }
    }

    public void TweenToTransparent(Renderer renderer, int materialIndex)
    {
        // Finishes any tween still running on this material so an unfinished fade back to opaque
        // cannot overwrite this one.
        renderer.materials[materialIndex].DOComplete();

        // Copies the material and swaps its shader, then snaps _Transparency to 1 and tweens it to
        // 0.3 over 0.6 seconds.
        Material newMaterial = new Material(renderer.materials[materialIndex]);
        renderer.materials[materialIndex] = newMaterial;

        renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Transparent");

        renderer.materials[materialIndex].SetFloat("_Transparency", 1);

        renderer.materials[materialIndex].DOFloat(0.3f, "_Transparency", 0.6f);
    }

    public void TweenToTransparentFurniturePlacement(Renderer renderer, int materialIndex)
    {
        Material newMaterial = new Material(renderer.materials[materialIndex]);
        renderer.materials[materialIndex] = newMaterial;

        renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Transparent");

        renderer.materials[materialIndex].SetFloat("_Transparency", 1);

        // Fades to 0.5 rather than 0.3 and raises the render queue to 6000, so the placement
        // preview draws after materials in lower queues.
        renderer.materials[materialIndex].DOFloat(0.5f, "_Transparency", 0.6f);

        renderer.materials[materialIndex].renderQueue = 6000;
    }

    /// <summary>
    /// Fades _Transparency from 0.6 to 1 over 0.2 seconds while still on the transparent shader;
    /// only when the tween completes is a copy switched back to the outline shader with queue 3000,
    /// so the swap happens at full opacity.
    /// </summary>
    private void TweenToOpaque(Renderer renderer, int materialIndex)
    {
        renderer.materials[materialIndex].DOComplete();

        renderer.materials[materialIndex].SetFloat("_Transparency", 0.6f);

        renderer.materials[materialIndex].DOFloat(1.0f, "_Transparency", 0.2f).OnComplete(() =>
        {
            Material newMaterial = new Material(renderer.materials[materialIndex]);
            renderer.materials[materialIndex] = newMaterial;

            renderer.materials[materialIndex].shader = Shader.Find("KittyKeeper/Colour Change + Specular Outline");

            renderer.materials[materialIndex].renderQueue = 3000;
        });
    }

    /// <summary>
    /// The anchor moves up to be a sibling under the furniture's parent and the furniture becomes
    /// its child, so scaling the anchor scales the furniture around the anchor's position. Stopping
    /// resets the scale and reverses both moves. A repeated call with the same state does nothing,
    /// since pulseRoutine records whether a pulse runs.
    /// </summary>
    public void SetPulsing(bool pulsing)
    {
        if (pulseAnchor == null)
        {
            return;
        }

        if (pulsing && pulseRoutine == null)
        {
            // The anchor must leave the furniture first; parenting the furniture under its own
            // child would form a loop.
            pulseAnchor.transform.parent = this.transform.parent;
            transform.parent = pulseAnchor;
            pulseRoutine = StartCoroutine(PulseFurniture());
        }
        else if (!pulsing && pulseRoutine != null)
        {
            pulseAnchor.localScale = Vector3.one;
            StopCoroutine(pulseRoutine);
            pulseRoutine = null;
            // The furniture returns to the anchor's parent before the anchor goes back under the
            // furniture, mirroring the start order.
            transform.parent = pulseAnchor.parent;
            pulseAnchor.transform.parent = transform;
        }
    }

    /// <summary>
    /// Loops until SetPulsing stops it. Time wraps within one period and the curve is sampled at
    /// the 0 to 1 fraction; e.g. PulsePeriod 1, PulseScale 0.1 and a curve value of 0.5 at 0.3
    /// seconds give a scale of 1.05.
    /// </summary>
    IEnumerator PulseFurniture()
    {
        float currentPeriod = 0f;

        while (true)
        {
            currentPeriod += Time.deltaTime;
            if (currentPeriod >= pulseConfig.PulsePeriod)
            {
                currentPeriod -= pulseConfig.PulsePeriod;
            }

            float pulseScale = pulseConfig.PulseScale * pulseConfig.PulseCurve.Evaluate(currentPeriod / pulseConfig.PulsePeriod);

            pulseAnchor.localScale = Vector3.one * (1 + pulseScale);

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Editor markers with distinct colours and shrinking radii, so coincident entry, exit and drop
    /// points stay distinguishable.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (entryPosition != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(entryPosition.position, 0.2f);
        }

        if (exitPosition != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(exitPosition.position, 0.175f);
        }

        if (dropPosition != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(dropPosition.position, 0.15f);
        }
    }

    /// <summary>
    /// Clip name passed to FurnitureAudioHelper and seconds to wait before playing; entries are
    /// indexed by prop cycle.
    /// </summary>
    [Serializable]
    private struct FurnitureAudio
    {
        public string clipName;
        public float delay;
    }

    /// <summary>
    /// WalkUp and Drop select animator triggers in InteractionBegan; Sleep fires only Idle and,
    /// like Drop, registers the kitty.
    /// </summary>
    public enum PropInteractionTypes
    {
        WalkUp,
        Drop,
        Sleep
    }
}
