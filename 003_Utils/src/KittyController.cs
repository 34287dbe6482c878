using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AWSSDK.Examples;
using UnityEngine;
using UnityEngine.AI;

public class KittyController : MonoBehaviour
{
    private NavMeshAgent navMeshAgent;
    protected Animator animator;
    protected FurnitureItem currentProp;
    protected CurrentActions currentAction;
    private RoomManager room;
    [SerializeField]
    private bool isHeroCat;
    private Vector3 destinationPosition;
    [SerializeField]
    private FloatingTextPopup floatingXP;
    [SerializeField]
    private AlertPopup catAlert;
    [SerializeField]
    private CatMenu catMenu;
    private CatMenu catMenuPopup;
    [SerializeField]
    private TreatsMenu treatsMenuPrefab;
    private TreatsMenu treatsMenu;
    [SerializeField]
    private HatMenu hatMenuPrefab;

    [SerializeField]
    private KittyXP kittyXP;
    [SerializeField]
    private KittyLevel kittyLevel;
    private KittyLevel kittyLevelPopup;

    [SerializeField]
    private CustomKittyAttributes attributes;
    private bool isVisiting;
    [SerializeField]
    private bool debugKitty;

    private static bool lockRandomFurnitureInteraction = false;
    private bool furnitureOnCoolDown;
    private float furnitureCooldownTime;
    private bool chooseActionLock;
    private bool forceLevelUpXPNextInteraction;
    private Transform kittyFollowTarget;
    private bool sleeping;

    private float xpBoostCheckTimer;
    private const int LastUsedDuration = 180;

    private Transform kittyXPTransform;
    private Transform kittyCoinTransform;

    private ParticleSystem auraParticles;
    private KittyTreat treatGO = null;
    private KittyCelebration celebrateGO = null;
    private bool canIdleSleep = true;
    #region Events

    /// <summary>
    ///    Occures when a kitty interacts with furniture and gets rewards
    /// </summary>
    public static event InteractionDelegate onFurnitureInteractionComplete;

    /// <summary>
    /// Occurs when kittyController animates a prop animation and triggers audio
    /// </summary>
    public static event InteractionDelegate onFurnitureInteractionStarted;

    /// <summary>
    ///    Occurs when a KittyController gets a treat
    /// </summary>
    public static event TreatDelegate onTreatGiven;

    /// <summary>
    ///    Occurs when a KittyController completes the animation of getting a treat
    /// </summary>
    public static event TreatDelegate onTreatAnimationComplete;

    /// <summary>
    ///    Occurs when a KittyController starts celebrating
    /// </summary>
    public static event CelebrateDelegate onCelebrateStarted;

    /// <summary>
    ///    Occurs when a KittyController completes the animation of getting a celebration
    /// </summary>
    public static event CelebrateDelegate onCelebrateAnimationComplete;

    /// <summary>
    ///    Occurs when a KittyController gets a hat
    /// </summary>
    public static event HatDelegate onHatGiven;

    /// <summary>
    ///    Occurs when a KittyController completes the animation of getting a hat
    /// </summary>
    public static event HatDelegate onHatAnimationComplete;

    #endregion

    #region Properties
    public NavMeshAgent NavMeshAgent
    {
        get { return navMeshAgent; }
        set { navMeshAgent = value; }
    }

    public Animator Animator
    {
        get { return animator; }
        set { animator = value; }
    }

    public FurnitureItem CurrentProp
    {
        get { return currentProp; }
    }

    public CurrentActions CurrentAction
    {
        get { return currentAction; }
        protected set { currentAction = value; }
    }

    public RoomManager Room
    {
        get { return room; }
        set { room = value; }
    }

    public bool IsHeroCat
    {
        get { return isHeroCat; }
        set { isHeroCat = value; }
    }

    public AlertPopup CatAlert
    {
        get { return catAlert; }
    }

    public CatMenu CatMenuPopup
    {
        get { return catMenuPopup; }
    }

    public TreatsMenu TreatsMenu
    {
        get { return treatsMenu; }
    }

    public HatMenu HatMenu { get; private set; }

    public CustomKittyAttributes Attributes
    {
        get
        {
            return attributes;
        }

        set
        {
            attributes = value;
        }
    }

    public bool IsVisiting
    {
        get
        {
            return isVisiting;
        }

        set
        {
            isVisiting = value;
        }
    }

    public static bool LockRandomFurnitureInteraction
    {
        get
        {
            return lockRandomFurnitureInteraction;
        }
        set
        {
            lockRandomFurnitureInteraction = value;
        }
    }

    public Transform KittyFollowTarget
    {
        get
        {
            return kittyFollowTarget;
        }
    }

    public bool Sleeping
    {
        get { return sleeping; }
    }
    public bool InteractionCausedByPlayerDrop { get; private set; }

    public bool DisableWalkingToPropAnims { get; private set; }

    #endregion

    #region Helpers

    public static string GetNameOfRarityEnumValue(Rarity rarity)
    {
        return Enum.GetName(typeof(Rarity), rarity);
    }

    public static string GetRarityBadgeImageResourcePathPrefix
    {
        get
        {
            return "RarityBadges/Badge_";
        }
    }

    public static string GetRarityBadgeImageResourcePath(Rarity rarity)
    {
        return string.Format("{0}{1}", GetRarityBadgeImageResourcePathPrefix, GetNameOfRarityEnumValue(rarity));
    }

    public static string RarityName(KittyController.Rarity rarity) 
    {
        return Translation.Get ("Rarity/{0}/Name", rarity.ToString());
    }
    
    public static string RarityCatText(KittyController.Rarity rarity)
    {
        return string.Format("{0} {1}", RarityName(rarity), Translation.Get("Panels/Common/Term/Cat"));
    }


    #endregion

    private enum Award
    {
        None = 0,
        Coins = 1,
        Gems = 2,
        CoinsAndGems = 3,
        Count
    }

    private enum Multiplier
    {
        XP,
        Coin
    }


    public enum CurrentActions
    {
        Idle,
        WalkingToRandom,
        WalkingToProp,
        RunningPropAnim,
        Dragging,
        WalkingToTreat,
        RunningTreatAnim,
        WalkToCelebate,
        Celebrate
    }

    [Serializable]
    public enum Rarity
    {
        Common,
        Rare,
        UltraRare,
        LimitedEdition,
        Special,
        Hero,
        KittyAdventures
    }

    [Serializable]
    public enum Gender
    {
        Male,
        Female
    }

    public delegate void InteractionDelegate(KittyController kitty, FurnitureItem furniture);
    public delegate void TreatDelegate(KittyController kitty);
    public delegate void CelebrateDelegate(KittyController kitty);
    public delegate void HatDelegate(KittyController kitty);

    #region Awake
    void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        kittyFollowTarget = GetComponentInChildren<KittyNodePosition>().transform;
        DisableWalkingToPropAnims = false;
    }

    private void RandomiseNavMeshAvoidancePriority()
    {
        navMeshAgent.avoidancePriority = UnityEngine.Random.Range(30, 50);
    }
    #endregion
#if UNITY_EDITOR
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(destinationPosition, .2f);
    }
#endif

    private void GenerateFurnitureTreatCollider()
    {
        if(treatGO == null)
        {
           return;
        }

        RemoveFurnitureTreatCollider();

        var furnitureTreatColliderGO = Instantiate(Resources.Load<FurnitureTreatCollider>("Prefabs/FurnitureTreatCollider"), Room.transform);
        if (furnitureTreatColliderGO != null)
        {

            furnitureTreatColliderGO.transform.position = treatGO.transform.position;
            furnitureTreatColliderGO.CatId = Attributes.catId;
        }
    }

    private void GenerateCelebrateFurnitureCollider()
    {
        if (celebrateGO == null)
        {
            return;
        }
        RemoveFurnitureCelebrationCollider();

        var celebrateCollider = Instantiate(Resources.Load<FurnitureCelebrationCollider>("Prefabs/FurnitureCelebrationCollider"), Room.transform);
        if (celebrateCollider != null)
        {

            celebrateCollider.transform.position = celebrateGO.transform.position;
            celebrateCollider.CatId = Attributes.catId;
        }
    }

    private void RemoveFurnitureTreatCollider()
    {
        var furnitureTreatColliderGOArray = Room.GetComponentsInChildren<FurnitureTreatCollider>();
        if (furnitureTreatColliderGOArray == null)
        {
            return;
        }

        for (var i = 0; i < furnitureTreatColliderGOArray.Length; i++)
        {
            var treatCollider = furnitureTreatColliderGOArray[i];
            if (treatCollider == null)
            {
                continue;
            }

            if (treatCollider.CatId != Attributes.catId)
            {
                continue;
            }

            Destroy(treatCollider.gameObject);
            return;
        }
    }
    private void RemoveFurnitureCelebrationCollider()
    {
        var celebrateColliderArray = Room.GetComponentsInChildren<FurnitureCelebrationCollider>();
        if (celebrateColliderArray == null)
        {
            return;
        }

        for (var i = 0; i < celebrateColliderArray.Length; i++)
        {
            var treatCollider = celebrateColliderArray[i];
            if (treatCollider == null)
            {
                continue;
            }

            if (treatCollider.CatId != Attributes.catId)
            {
                continue;
            }

            Destroy(treatCollider.gameObject);
            return;
        }
    }

    #region Update
    void Update()
    {

        if (furnitureOnCoolDown)
        {
            furnitureCooldownTime += Time.deltaTime;
            if (furnitureCooldownTime >= PlayerDataManager.Instance.Furniture.CooldownDuration)
            {
                furnitureOnCoolDown = false;
                furnitureCooldownTime = 0;
            }
        }

        if (navMeshAgent.enabled && navMeshAgent.isOnNavMesh)
        {
            if (navMeshAgent.remainingDistance < navMeshAgent.stoppingDistance)
            {
                if (currentAction == CurrentActions.WalkingToProp)
                {
                    RunPropAnim();
                }
                else if (currentAction == CurrentActions.WalkingToRandom)
                {
                    ActionComplete();
                }
                else if (currentAction == CurrentActions.WalkingToTreat)
                {
                    RunTreatAnim();
                }
                else if (currentAction == CurrentActions.WalkToCelebate)
                {
                    RunCelebrateAnim();
                }

            }
        }

        if (currentAction == CurrentActions.WalkingToRandom)
        {
            if (navMeshAgent.velocity.magnitude < float.Epsilon)
            {
                if (navMeshAgent.hasPath)
                {
                    ChooseAction();
                }
            }
        }

        if (xpBoostCheckTimer >= 1)
        {
            xpBoostCheckTimer = 0;
            CheckAura();
            CheckHat();
        }
        else
        {
            xpBoostCheckTimer += Time.deltaTime;
        }

        if (kittyLevelPopup != null)
        {
            if (IsShowingAlert() || IsShowingCatMenu())
            {
                kittyLevelPopup.HideMenu(true);
            }
        }

        CheckVisitingCats();
    }
    #endregion

    #region Start
    void Start()
    {
        if (currentProp == null)
        {
            ChooseAction();
        }

        if (!Attributes.IsTreatComplete())
        {
            if (auraParticles == null)
            {
                auraParticles = TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.AuraParticles, GetComponentInChildren<CameraNode>().transform);
            }
        }
    }
    #endregion

    protected virtual void CheckAura()
    {
        if (Attributes.IsTreatComplete())
        {
            if (auraParticles != null)
            {
                Destroy(auraParticles.gameObject);
            }
        }
    }

    protected virtual void CheckHat()
    {
		
        if (!string.IsNullOrEmpty(Attributes.hatId))
        {
            if (Attributes.IsHatComplete())
            {
				
                RemoveHatFromKitty (true);
            }
        }
    }

    protected virtual void ChooseAction()
    {
        //if we're being dragged by the player, don't ever do this action
        if (currentAction == CurrentActions.Dragging)
        {
            return;
        }

        if (chooseActionLock)
        {
            return;
        }

        currentProp = null;
        InteractionCausedByPlayerDrop = false;
        sleeping = false;

        if(treatGO != null)
        {
            MoveToTreat(treatGO, false);
        }
        else if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);            
        }
        else
        {
            var option = 0;
            if(furnitureOnCoolDown || lockRandomFurnitureInteraction || IsVisiting)
            {
                option = UnityEngine.Random.Range(0, 2);//0-1
            }
            else
            {
                option = UnityEngine.Random.Range(0, 3);//0-2
            }

            switch (option)
            {
                case 0:
                    MoveToRandomDestination();
                    break;
                case 1:
                    Idle();
                    break;
                case 2:
                    MoveToRandomProp();
                    break;
            }
        }
    }

    protected void MoveToRandomDestination()
    {
        if (room == null)
        {
            return;
        }

        currentAction = CurrentActions.WalkingToRandom;
        destinationPosition = room.GetRandomLocation();
        EnableNavigation();
        var valid = SetKittyDestination(destinationPosition);
        if (!valid)
        {
            ChooseAction();
        }
    }

    void MoveToSetDestination (Vector3 destination)
    {
        currentAction = CurrentActions.WalkingToRandom;
        destinationPosition = destination;
        EnableNavigation();
        var valid = SetKittyDestination(destinationPosition);
        if (!valid)
        {
            ChooseAction();
        }

    }

    public void ForceMoveToRandomDestination()
    {
        MoveToRandomDestination();
    }


    public void MoveToTreat(KittyTreat treatGO, bool instant)
    {
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("KITTY MOVE TO TREAT!!!!", "yellow");

        }
        this.treatGO = treatGO;
        GenerateFurnitureTreatCollider();

        if (currentAction == CurrentActions.RunningPropAnim)
        {
            PropAnimComplete(false);
        }

        destinationPosition = treatGO.EntryPoint.position;
        currentAction = CurrentActions.WalkingToTreat;

        if (instant)
        {
            DisableNavigation();
            transform.position = treatGO.EntryPoint.position;
            RunTreatAnim();
        }
        else
        {
            EnableNavigation();
            SetKittyDestination(destinationPosition);

        }

    }

    public KittyTreat GetTreat()
    {
        if(treatGO == null)
        {
            return null;
        }
        return treatGO;
    }


    public static Rarity? GetRarity(string rarity)
    {

        switch (rarity)
        {
            case "Common":
                return Rarity.Common;
            case "Rare":
                return Rarity.Rare;
            case "UltraRare":
                return Rarity.UltraRare;
            case "LimitedEdition":
                return Rarity.LimitedEdition;
            case "Special":
                return Rarity.Special;
            case "Hero":
                return Rarity.Hero;
            case "KittyAdventures":
                return Rarity.KittyAdventures;
            default:
                return null;
        }
    }

    public bool CanKittyPropWalkBeCancelled(float distance = .2f)
    {
        if (currentAction == CurrentActions.WalkingToProp)
        {
            if (Vector3.Distance(transform.position, destinationPosition) > distance)
            {
                return true;
            }
        }
        return false;
    }

    public void MoveToSetProp(FurnitureItem item)
    {
        currentAction = CurrentActions.WalkingToProp;
        currentProp = item;
        EnableNavigation();
        destinationPosition = currentProp.EntryPosition.position;
        var valid = SetKittyDestination(currentProp.EntryPosition.position);
        currentProp.KittyWalkingToProp(this);
    }
	//move to set prop without walkdestination
    public void InstantFurnitureInteraction(FurnitureItem item)
    {
        if (item == null)
        {
            return;
        }
        currentAction = CurrentActions.WalkingToProp;
        currentProp = item;
        destinationPosition = currentProp.EntryPosition.position;
        currentProp.KittyWalkingToProp(this);
        DisableNavigation();
        RunPropAnim();
    }



    void MoveToRandomProp()
    {
        currentAction = CurrentActions.WalkingToProp;

        if (!string.IsNullOrEmpty(Attributes.lastUsedItemId))
        {
            currentProp = room.GetRandomUnusedProp(Attributes.lastUsedItemId);
        }
        else
        {
            currentProp = room.GetRandomUnusedProp(null);
        }
        EnableNavigation();
        if (debugKitty)
        {
            Debug.Log("CatController - Move to random prop: " + currentProp);
        }

        if (currentProp == null || currentProp.EntryPosition == null || !SetKittyDestination(currentProp.EntryPosition.position))
        {
            if (debugKitty)
            {
                Debug.Log("Destination was invalid. Try something else.");
            }
            ChooseAction();
        }
        else
        {
            destinationPosition = currentProp.EntryPosition.position;
            currentProp.KittyWalkingToProp(this);
        }
    }

    protected void Idle()
    {
        if (currentAction != CurrentActions.Dragging)
        {
            int idleAnimRandom;
            if (!canIdleSleep)
            {
                idleAnimRandom = UnityEngine.Random.Range(0, 5);
            }
            else
            {
                idleAnimRandom = UnityEngine.Random.Range(0, 6);
            }
            var idleSleepRandom = UnityEngine.Random.Range(0, 5);
            sleeping = idleAnimRandom >= 5;
            currentAction = CurrentActions.Idle;
            DisableNavigation();
            animator.SetInteger("IdleRandom", idleAnimRandom);
            animator.SetInteger("IdleSleepRandom", idleSleepRandom);
            animator.SetTrigger("Idle");

        }
        else
        {
            if (debugKitty)
            {
                Debug.LogError("CAUGHT!");
            }
        }
    }

    public void IdleAnimComplete()
    {
        ActionComplete();
    }

    protected bool ShouldCelebrate()
    {
        if (celebrateGO == null)
        {
            return false;
        }

        if (currentAction == CurrentActions.Celebrate)
        {
            return false;
        }

        if (currentAction == CurrentActions.WalkToCelebate)
        {
            return false;
        }

        return true;
    }

    //Helper function to start the celebration
    public void StartCelebration(ref GameObject kittyGO,  bool forceRotation = false)
    {
        CreateCelebrateGOAtCatLocation(ref kittyGO, forceRotation, "Prefabs/KittyCelebration");

    }

    private static void CreateCelebrateGOAtCatLocation(ref GameObject kittyGO, bool forceRotation, string kittyCelebrationGOPrefabPath)
    {
        if (kittyGO == null || string.IsNullOrEmpty(kittyCelebrationGOPrefabPath))
        {
            return;
        }

        var kc = kittyGO.GetComponent<KittyController>();
        if (kc == null)
        {
            return;
        }

        if (forceRotation)
        {
            kc.transform.rotation = Quaternion.Inverse(Quaternion.identity);
        }
        forceRotation = false;
        var pos = kc.transform.position;

        var animating = kc.CurrentAction == CurrentActions.RunningPropAnim;
        if (!animating)
        {
            pos += kc.transform.forward;
        }
        else
        {
            pos -= kc.transform.forward * CelebrateTransitionPoint();
        }
        var kittyCelebrationGOPrefab = Resources.Load<GameObject>(kittyCelebrationGOPrefabPath);
        var rotation = kc.transform.eulerAngles;
        rotation.z = rotation.x = 0;
        var kittyCelebrationGO = Instantiate(kittyCelebrationGOPrefab, pos, Quaternion.Euler(rotation));
        pos = kittyCelebrationGO.transform.position;
        pos.y = HouseController.Instance.CurrentRoom.GroundHeight( true );
        kittyCelebrationGO.transform.position = pos;
        var kittyCelebration = kittyCelebrationGO.GetComponent<KittyCelebration>();
        kc.MoveToCelebrate(kittyCelebration, true);
    }

    /// <summary>
    /// Used When spawning KittyCelebration prefab
    /// </summary>
    private static float CelebrateTransitionPoint()
    {
        var where = KittyManager.KittyCelebrationTransitionPoints;
        if (where == null)
        {
            Debug.Log("using fallback Transition point for celebration");
            return 1f;
        }
        return where.localPosition.z;
    }

    protected void MoveToCelebrate(KittyCelebration celebrateGO, bool instant)
    {
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("KITTY MOVE TO Celebrate!!!!", "yellow");

        }
        this.celebrateGO = celebrateGO;
        GenerateCelebrateFurnitureCollider();

        if (currentAction == CurrentActions.RunningPropAnim)
        {
            PropAnimComplete(false);
        }

        destinationPosition = celebrateGO.transform.position;
        currentAction = CurrentActions.WalkToCelebate;

        if (instant)
        {
            DisableNavigation();
            transform.position = destinationPosition;
            RunCelebrateAnim();
        }
        else
        {
            EnableNavigation();
            SetKittyDestination(destinationPosition);

        }
    }

    void RunCelebrateAnim()
    {
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("Run Celebrate Anim", "yellow");

        }
        if (celebrateGO == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            if (debugKitty)
            {
                TorvaRa.MKLog.Log("Run Celebrate Anim EXIT", "yellow");

            }
            return;
        }
        currentAction = CurrentActions.Celebrate;
        DisableNavigation();
        transform.position = celebrateGO.transform.position;
        transform.rotation = celebrateGO.transform.rotation;
        animator.SetTrigger("Celebrate_LevelUp");

        animator.SetInteger("Celebrate_LevelUp_RandomAnimation", UnityEngine.Random.Range(1, 8));
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("Run Celebrate Anim Call Celebrate Given", "yellow");

        }
        CelebrationStarted();
    }

    protected virtual void CelebrationStarted()
    {
        if (onCelebrateStarted != null)
        {
            onCelebrateStarted(this);
        }
    }

    public void CelebrateAnimCompleted()
    {
        AudioManager.PlayRandomMeow();
        if (celebrateGO != null)
        {
            transform.position = celebrateGO.transform.position;
        }
        RemoveFurnitureCelebrationCollider();
        if (onCelebrateAnimationComplete != null)
        {
            onCelebrateAnimationComplete(this);
        }
        if (celebrateGO != null)
        {
            Destroy(celebrateGO.gameObject);
        }


        var destinationPoint = transform.position + transform.forward * 0.6f;

        MoveToSetDestination(destinationPoint);
    }

    void ActionComplete()
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat && currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
        }
        else if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
        }
        else
        {
            switch (currentAction)
            {
                case CurrentActions.Idle:
                    ChooseAction();
                    break;
                case CurrentActions.WalkingToRandom:
                    ChooseAction();
                    break;
                case CurrentActions.WalkingToProp:
                    RunPropAnim();
                    break;
                case CurrentActions.RunningPropAnim:
                    ChooseAction();
                    break;
                case CurrentActions.Celebrate:
                    ChooseAction();
                    break;
            }
        }
    }

    public void HideTreat()
    {
        if(treatGO != null)
        {
            treatGO.gameObject.SetActive(false);
        }
        
        if (auraParticles == null)
        {
            auraParticles = TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.AuraParticles, GetComponentInChildren<CameraNode>().transform);
        }

        ShowHearts();
    }

    protected virtual void ShowHearts()
    {
        TreatsManager.Instance.GenerateParticleEffect(TreatsManager.Instance.HeartParticles, this.transform);
    }

    void RunPropAnim()
    {
        if (currentProp == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            return;
        }

        currentAction = CurrentActions.RunningPropAnim;

        DisableNavigation();

        transform.position = currentProp.AnimationOffsetAnchor.position;
        transform.rotation = currentProp.EntryPosition.rotation;

        currentProp.TriggerAudio(false);

        currentProp.InteractionBegan(this, FurnitureItem.PropInteractionTypes.WalkUp);
        animator.SetInteger(currentProp.PropCycleParameterName, currentProp.CurrentPropCycle);
        animator.SetTrigger(currentProp.WalkUpTrigger);

    }

    void RunTreatAnim()
    {
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("Run Treat Anim", "yellow");

        }
        if (treatGO == null)
        {
            currentAction = CurrentActions.Idle;
            ChooseAction();
            if (debugKitty)
            {
                TorvaRa.MKLog.Log("Run Treat Anim EXIT", "yellow");

            }
            return;
        }
        currentAction = CurrentActions.RunningTreatAnim;
        DisableNavigation();
        transform.position = treatGO.transform.position;
        transform.rotation = treatGO.EntryPoint.rotation;
        animator.SetTrigger("TreatBeforeDrop");
        animator.SetInteger("TreatEntryRandom", UnityEngine.Random.Range(0, 5));

        PlayerTreats.Instance.SelectedTreat = null;
        if (debugKitty)
        {
            TorvaRa.MKLog.Log("Run Treat Anim Call Treat Given", "yellow");

        }
        TreatGiven();
    }



    protected virtual void TreatGiven()
    {
        if (onTreatGiven != null)
        {
            onTreatGiven(this);
        }
    }

    bool SetKittyDestination(Vector3 destination)
    {
        NavMeshHit hit;
        var valid = NavMesh.SamplePosition(destination, out hit, 3.0f, room.NavMeshMask);
        if (valid)
        {
            destinationPosition = hit.position;
            navMeshAgent.destination = destination;
            animator.SetTrigger("Walk");
            return true;
        }
        else
        {
            if (debugKitty)
            {
                Debug.Log("Trying to set destination failed =(");
            }
            return false;
        }

    }
    void EnableNavigation()
    {

        navMeshAgent.enabled = true;
        navMeshAgent.updateRotation = true;
        navMeshAgent.updatePosition = true;
    }

    protected void DisableNavigation()
    {

        navMeshAgent.enabled = false;
        navMeshAgent.updateRotation = false;

    }

    public virtual void PickUp()
    {
        if (currentProp != null)
        {
            currentProp.InteractionComplete(this);
        }
        DisableNavigation();
        CurrentAction = CurrentActions.Dragging;
        animator.ResetTrigger("Idle");
        animator.SetTrigger("PickedUp");
        sleeping = false;
        AudioManager.PlayRandomMeow();
    }

    public virtual void DropProp(FurnitureItem prop = null)
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat && currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
        }
        else if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
        }
        else
        {
            if (prop == null)
            {
                return;
            }

            CurrentAction = CurrentActions.RunningPropAnim;
            currentProp = prop;
            prop.InteractionBegan(this, FurnitureItem.PropInteractionTypes.Drop);


            transform.position = currentProp.AnimationOffsetAnchor.position;
            transform.rotation = currentProp.AnimationOffsetAnchor.rotation;
            animator.SetInteger(prop.PropCycleParameterName, prop.CurrentPropCycle);
            animator.SetTrigger(prop.DropTrigger);
            prop.TriggerAudio(true);

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyDropOnFurniture, false);

            InteractionCausedByPlayerDrop = true;

            if (onFurnitureInteractionStarted != null)
            {
                onFurnitureInteractionStarted(this, prop);
            }
        }
    }


    public void SleepOnProp(FurnitureItem prop = null)
    {
        if (prop == null)
        {
            return;
        }

        currentProp = prop;

        prop.InteractionBegan(this, FurnitureItem.PropInteractionTypes.Sleep);

        CurrentAction = CurrentActions.RunningPropAnim;
        sleeping = true;
        DisableNavigation();

        transform.position = currentProp.AnimationOffsetAnchor.position;
        transform.rotation = currentProp.EntryPosition.rotation;
        animator.SetTrigger(currentProp.SleepingTrigger);
    }

    bool NonFurnitureInteractions
    {
        get { return (currentAction == CurrentActions.Dragging || currentAction == CurrentActions.WalkingToTreat || currentAction == CurrentActions.RunningTreatAnim || currentAction == CurrentActions.WalkToCelebate || currentAction == CurrentActions.Celebrate); }
    }

    public void PropAnimComplete(bool allowReward = true)
    {
        if (NonFurnitureInteractions)
        {
            return;
        }

        if (currentProp != null)
        {
            furnitureOnCoolDown = true;
            currentProp.InteractionComplete(this);

            transform.position = currentProp.ExitPosition.position;
            if (allowReward)
            {
                FurnitureInteraction();
            }
            AudioManager.PlayRandomMeow();

            DelayIdleSleep();

            currentProp = null;
            InteractionCausedByPlayerDrop = false;
        }



        var destinationPoint = transform.position + transform.forward * 0.6f;


        MoveToSetDestination(destinationPoint);

        if (allowReward)
        {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyUseFurniture, false);
        }

    }



    /// <summary>
    /// triggered by animation end
    /// </summary>
    public virtual void TreatAnimComplete(bool allowReward = true)
    {
        AudioManager.PlayRandomMeow();
        if (treatGO != null)
        {
            transform.position = treatGO.ExitPoint.position;
        }
        var particleArray = GetComponentsInChildren<ParticleSystem>();
        for (var i = 0; i < particleArray.Length; i++)
        {
            if (particleArray[i].gameObject.name.StartsWith("P_TreatHeartsEating"))
            {
                Destroy(particleArray[i].gameObject);
            }
        }
        RemoveFurnitureTreatCollider();
        if (onTreatAnimationComplete != null)
        {
            onTreatAnimationComplete(this);
        }
        if (treatGO != null)
        {
            Destroy(treatGO.gameObject);
        }

        var destinationPoint = transform.position + transform.forward * 0.6f;
        MoveToSetDestination(destinationPoint);
         
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FinishTreat, false);
    }



    int AdjustedMultiplier(int amount, float multiplier)
    {
        var multiplierValue = amount + Mathf.CeilToInt(amount * (multiplier / 100f));

        return multiplierValue;
    }

    int AdjustedKittyMultiplier(int amount, Multiplier multiplierType)
    {
        var isTreatComplete = Attributes.IsTreatComplete();
        var isHatComplete = Attributes.IsHatComplete();

        if (Attributes.rarity == Rarity.Common)
        {
            if (multiplierType == Multiplier.XP)
            {
                if (Attributes.xpMultiplier > 1)
                {
                    return AdjustedMultiplier(amount, (Attributes.xpMultiplier - 1) * 100);
                }
                return amount;
            }
            if (multiplierType == Multiplier.Coin)
            {
                if (Attributes.coinMultiplier > 1)
                {
                    return AdjustedMultiplier(amount, (Attributes.coinMultiplier - 1) * 100);
                }
                return amount;
            }
            return amount;
        }
        var kitty = KittyManager.Instance.GetKittyItem(Attributes.catId);
        if (kitty == null)
        {
            return amount;
        }

        if (multiplierType == Multiplier.XP)
        {
            if (Attributes.xpMultiplier > 1)
            {
                return AdjustedMultiplier(amount, kitty.Multiplier + ((Attributes.xpMultiplier - 1) * 100));
            }
            return AdjustedMultiplier(amount, kitty.Multiplier);
        }
        else if (multiplierType == Multiplier.Coin)
        {
            if (Attributes.coinMultiplier > 1)
            {
                return AdjustedMultiplier(amount, kitty.Multiplier + ((Attributes.coinMultiplier - 1) * 100));
            }
            return AdjustedMultiplier(amount, kitty.Multiplier);
        }
        return AdjustedMultiplier(amount, kitty.Multiplier);
    }

    void FurnitureInteraction()
    {
        if (FriendHouseController.Instance != null)
        {
            return;
        }
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Tutorial)
        {
            if (onFurnitureInteractionComplete != null)
            {
                onFurnitureInteractionComplete(this, currentProp);
            }
        }

        // Allocate rewards if the camera is on the kitty's room or the kitty's room is the current room
        if (MasterCamera.Instance.CameraNode == room.RoomCameraNode || room == HouseController.Instance.CurrentRoom)
        {
            if (HouseController.Instance.RoomsRenovated.Count > 0)
            {
                //if furniture is null then exit
                if (currentProp == null || currentProp.Data == null || currentProp.Data.ItemName == null)
                {
                    return;
                }

                ApplyFurnitureRewards();
                forceLevelUpXPNextInteraction = false;

                KittyInteraction();
            }
        }
    }

    void ApplyFurnitureRewards()
    {
        //if the player is not maxed out in level
        if (PlayerLevel.Instance.Level < PlayerLevel.Instance.MaxLevel)
        {
            //Calculate the  base reward of xp
            var furnitureXP = PlayerDataManager.Instance.Furniture.BaseXP;
            if (currentProp.Data.XpMultiplier > 0)
            {
                //if the furniture as an individual multiplier then calculate it
                furnitureXP = AdjustedMultiplier(furnitureXP, currentProp.Data.XpMultiplier);
            }
            //then get any additional multipliers on the kitty and apply it
            furnitureXP = AdjustedKittyMultiplier(furnitureXP, Multiplier.XP);

            //Calculate the  base reward of coins
            var furnitureCoin = PlayerDataManager.Instance.Furniture.BaseCoins;
            if (currentProp.Data.CoinMultiplier > 0)
            {
                //if the furniture as an individual multiplier then calculate it
                furnitureCoin = AdjustedMultiplier(furnitureCoin, currentProp.Data.CoinMultiplier);
            }
            //get any additional multipliers on the kitty and apply it
            furnitureCoin = AdjustedKittyMultiplier(furnitureCoin, Multiplier.Coin);

            //now check if the furniture has limits and apply it to the uses of that prop
            var points = currentProp.AddInteraction(furnitureXP);
            if (forceLevelUpXPNextInteraction)
            {
                points = PlayerLevel.Instance.PointsForNextLevel;
            }
            //if the furniture has reached its limits then set the coins to minimum and exit. The furniture will still move but the levelup will return 0 on the next iteration 
            if (points == 0)
            {
                points = 1;
                furnitureCoin = 0;
            }

            //adjust if kitty Treat multiplier is complete
            if (attributes.xpMultiplier > 1)
            {
                TreatsManager.Instance.FurnitureInteractionWithTreatComplete();
            }

            //get any additional per kittylevel rewards.
            points = Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, points);
            furnitureCoin = Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, furnitureCoin);

            InteractionRewards(points, furnitureCoin, 0, forceLevelUpXPNextInteraction);

            Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowXP();
        }
        else //if the player is maxed out in level then only give coins
        {
            //so calculate multipliers for coins only
            var furnitureCoin = PlayerDataManager.Instance.Furniture.BaseCoins;
            if (currentProp.Data.CoinMultiplier > 0)
            {
                furnitureCoin = AdjustedMultiplier(furnitureCoin, currentProp.Data.CoinMultiplier);
            }
            furnitureCoin = AdjustedKittyMultiplier(furnitureCoin, Multiplier.Coin);
            furnitureCoin = Singleton<CatLevelManager>.Instance.GetAdjustedBonus(attributes.level, furnitureCoin);

            InteractionRewards(0, furnitureCoin, 0);
        }
    }

    void KittyInteraction()
    {
        Attributes.SetLastUsedItem(currentProp.Data.ItemId, DateTime.Now);
        //to be safe set it onto the cat collection as well..
        CustomKittyAttributes foundKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == Attributes.catId);
        if (foundKitty != null)
        {
            foundKitty.SetLastUsedItem(currentProp.Data.ItemId, DateTime.Now);
        }

    }

    public virtual void DropGroundBegin()
    {
        animator.SetTrigger("Dropped");
    }
    public void DropGroundComplete()
    {
        if (treatGO != null && currentAction != CurrentActions.WalkingToTreat && currentAction != CurrentActions.RunningTreatAnim)
        {
            MoveToTreat(treatGO, false);
        }
        else if (ShouldCelebrate())
        {
            MoveToCelebrate(celebrateGO, false);
        }
        else
        {
            animator.ResetTrigger("Dropped");
            EnableNavigation();
            transform.localScale = Vector3.one;
            var position = transform.position;
            transform.position = position;
            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, transform.localEulerAngles.z);
            CurrentAction = CurrentActions.Idle;
            ChooseAction();
        }
    }

    public void SetPosition(Vector3 position)
    {
        animator.ResetTrigger("Dropped");
        EnableNavigation();
        transform.localScale = Vector3.one;
        transform.position = position;
        CurrentAction = CurrentActions.Idle;
    }

    public void SetChooseActionLock(bool locked)
    {
        chooseActionLock = locked;
    }

    public void CheckVisitingCats()
    {
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return;
        }

        if (!attributes.isVisiting)
        {
            return;
        }
        var timer = DateTime.Now - (DateTime)attributes.visitingStart;
        if (timer.TotalMinutes >= PlayerDataManager.Instance.House.VisitingCatDuration)
        {
            KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, false);

            RemoveVisitingCat(attributes);
        }
    }
    void RemoveVisitingCat(CustomKittyAttributes kitty)
    {
        MasterCamera.Instance.LockCamera = false;
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return;
        }

        if (!kitty.isVisiting)
        {
            return;
        }
        PlayerKitties.Instance.RemoveCatFromCollection(kitty, false);
    }

    public virtual void ShowCatMenu()
    {
        if (catMenu == null)
        {
            return;
        }
        catMenuPopup = Instantiate(catMenu);
        if (catMenuPopup == null)
        {
            return;
        }
        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }
        catMenuPopup.transform.SetParent(kittyFollowTarget);
        catMenuPopup.SetHideDelegate(() => { if (kittyLevelPopup != null) kittyLevelPopup.gameObject.SetActive(true); });
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CatMenuPopupHeight;
        catMenuPopup.transform.position = position;
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittyMenuShown, false);
    }

    public void UpdateCatMenu(CustomKittyAttributes attributes, string oldName = null)
    {
        var questPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();
        foreach (var cell in questPanel.QuestPopupCells)
        {
            if (cell.Quest != null)
            {
                if (cell.Quest.QuestGiver.identifier == attributes.catId && cell.Quest.QuestClass == KittyQuest.QuestClasses.Character)
                {
                    cell.UpdateCatNameInQuest(attributes, oldName);
                }
            }
        }

        if (catMenu == null || catMenuPopup == null)
        {
            return;
        }
        catMenuPopup.UpdateCatMenuName(attributes);
    }

    public void HideCatMenu()
    {
        if (catMenuPopup != null)
        {
            Destroy(catMenuPopup.gameObject);
        }
        catMenuPopup = null;

        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(true);
        }
    }

    public bool IsShowingCatMenu()
    {
        var menu = gameObject.GetComponentInChildren<CatMenu>();

        return menu != null;
    }

    public void ShowTreatsMenu(TreatsMenu.SelectedDelegate selectedDelegate = null)
    {
        if (treatsMenuPrefab == null || kittyFollowTarget == null)
        {
            return;
        }
        treatsMenu = Instantiate(treatsMenuPrefab, kittyFollowTarget);
        if (treatsMenu == null)
        {
            return;
        }
        treatsMenu.SetSelectedDelegate(selectedDelegate);
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.TreatsButtonHeight;
        treatsMenu.transform.position = position;
    }

    public void HideTreatsMenu()
    {
        if (treatsMenu != null)
        {
            Destroy(treatsMenu.gameObject);
        }
        treatsMenu = null;
    }

    public void ShowHatMenu(HatMenu.SelectedDelegate selectedDelegate = null)
    {
        if (hatMenuPrefab == null || kittyFollowTarget == null)
        {
            return;
        }
        HatMenu = Instantiate(hatMenuPrefab, kittyFollowTarget);
        if (HatMenu == null)
        {
            return;
        }
        HatMenu.SetSelectedDelegate(selectedDelegate);
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.TreatsButtonHeight;
        HatMenu.transform.position = position;
    }

    public void HideHatMenu()
    {
        if (HatMenu != null)
        {
            Destroy(HatMenu.gameObject);
        }
        HatMenu = null;
    }


    public void ShowKittyXPMenu(int xp, int coins, float duration = 1.0f)
    {
        if (kittyXP == null)
        {
            return;
        }

        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }

        var kittyXPGO = Instantiate(kittyXP);
        if (kittyXPGO == null)
        {
            return;
        }
        kittyXPGO.transform.SetParent(kittyFollowTarget);
        kittyXPGO.SetHideDelegate(() =>
        {
            if (kittyLevelPopup != null)
            {
                kittyLevelPopup.gameObject.SetActive(true);
            }
        });
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CoinsAndXPPopupHeight;
        kittyXPGO.transform.position = position;

        kittyXPTransform = kittyXPGO.XPTransform;
        kittyCoinTransform = kittyXPGO.CoinTransform;

        kittyXPGO.SetAmounts(xp, coins);
        kittyXPGO.Animate( duration);
    }

    public void ShowKittyLevel(bool autoHide = false, float secondsTillHide = 2f)
    {
        if (kittyLevel == null)
        {
            return;
        }
        if (kittyLevelPopup != null)
        {
            Destroy(kittyLevelPopup.gameObject);
        }

        kittyLevelPopup = Instantiate(kittyLevel);
        kittyLevelPopup.transform.SetParent(kittyFollowTarget);
        kittyLevelPopup.Configure(autoHide, secondsTillHide);
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.CoinsAndXPPopupHeight;
        kittyLevelPopup.transform.position = position;
        kittyLevelPopup.Level.text = string.Format("{0}", attributes.level);

    }

    public void HideKittyLevel()
    {
        if (kittyLevelPopup == null)
        {
            return;
        }
        kittyLevelPopup.HideMenu(false);

    }

    public void ShowAlert(bool pulseAlert = false)
    {
        if (catAlert == null)
        {
            return;
        }

        var alertPopup = Instantiate(catAlert);
        if (alertPopup == null)
        {
            return;
        }
        if (kittyLevelPopup != null)
        {
            kittyLevelPopup.gameObject.SetActive(false);
        }
        alertPopup.SetHideDelegate(() =>
        {
            if (kittyLevelPopup != null)
            {
                kittyLevelPopup.gameObject.SetActive(true);
            }
        });

        alertPopup.transform.SetParent(kittyFollowTarget);
        if (pulseAlert)
        {
            alertPopup.Pulse(true);
        }
        var position = kittyFollowTarget.position;
        position.y += PlayerDataManager.Instance.Kitties.VisitingCatsAlertHeight;
        alertPopup.transform.position = position;
    }

    public bool IsShowingAlert()
    {
        var menu = gameObject.GetComponentInChildren<AlertPopup>();

        return menu != null;
    }

    public void ForceLevelUpNextInteraction()
    {
        forceLevelUpXPNextInteraction = true;
    }


    public void ForceXPReward(int amount)
    {
        InteractionRewards(amount, 0, 0);
    }



    private bool CanUseParticles
    {
        get { return (MasterCamera.Instance.CameraNode.cameraType == CameraNode.CameraNodeTypes.Room) || (MasterCamera.Instance.CameraNode.cameraType == CameraNode.CameraNodeTypes.Kitty); }
    }

    void InteractionRewards(int xp, int coins, int gems, bool overrideLock = false)
    {
        if (PlayerLevel.Instance.HasXPDoubler)
        {
            xp *= 2;
        }

        ShowKittyXPMenu(xp, coins);

        if (xp > 0)
        {
            XPRewards(xp, CanUseParticles, overrideLock);
        }
        CoinAndGemRewards(coins, gems, CanUseParticles);


    }


    public void XPRewards(int xp, bool useParticles = false, bool overrideLock = false)
    {
        PlayerLevel.Instance.AddXP(xp, PlayerLevel.XPSources.FurnitureInteraction, overrideLock);
        if (useParticles)
        {
            Singleton<ParticleStorms>.Instance.SpawnXPStorm(Camera.main.WorldToScreenPoint(this.transform.position), ParticleStorms.GetParticleCountForRewardSize(xp), kittyXPTransform);
        }
    }

    public void CoinAndGemRewards(int coins, int gems, bool useParticles = false)
    {
        var screenPosition = Camera.main.WorldToScreenPoint(this.transform.position);
        if (coins > 0)
        {
            PlayerCurrency.Instance.AddCoins(coins, PlayerCurrency.CurrencyTypes.Soft, "Reward_KittyInteraction", string.Empty);
            if (useParticles)
            {
                Singleton<ParticleStorms>.Instance.SpawnCoinStorm(screenPosition, ParticleStorms.GetParticleCountForRewardSize(coins), kittyCoinTransform);
            }
        }

        if (gems > 0)
        {
            PlayerCurrency.Instance.AddGems(gems, PlayerCurrency.CurrencyTypes.Soft, "Reward_KittyInteraction", string.Empty);
            if (useParticles)
            {
                Singleton<ParticleStorms>.Instance.SpawnGemStorm(screenPosition, ParticleStorms.GetParticleCountForRewardSize(gems), kittyCoinTransform);
            }
        }
    }

    public void DisableRenderCulling()
    {
        var renderersArray = GetComponentsInChildren<SkinnedMeshRenderer>();
        for (var i = 0; i < renderersArray.Length; i++)
        {
            renderersArray[i].updateWhenOffscreen = true;
        }
    }

    public void EnableRenderCulling()
    {
        var renderersArray = GetComponentsInChildren<SkinnedMeshRenderer>();
        for (var i = 0; i < renderersArray.Length; i++)
        {
            renderersArray[i].updateWhenOffscreen = false;
        }
    }

    #region Cameras

    public virtual void KittyCamEnter()
    {
    }

    public virtual void KittyCamExit()
    {
    }
    #endregion


    public void ForceNonSleepingIdle()
    {
        StartCoroutine(DelayAction(1, () =>
        {
            CurrentAction = CurrentActions.Idle;
            DisableNavigation();
            animator.SetInteger("IdleRandom", UnityEngine.Random.Range(0, 5));
            animator.SetTrigger("Idle");
            sleeping = false;
        }));
    }

    System.Collections.IEnumerator DelayAction(int frames, Action action)
    {
        if (action == null)
        {
            yield break;
        }
        while (frames-- > 0)
        {
            yield return null;
        }
        action();
    }

    public void DelayIdleSleep()
    {
        StartCoroutine(DelayIdleSleepIE(5.0f));
    }

    System.Collections.IEnumerator DelayIdleSleepIE(float delay = 5.0f)
    {
        canIdleSleep = false;
        yield return new WaitForSeconds(delay);
        canIdleSleep = true;

    }

    public void AddHatToKitty(string hatId, bool save = true)
    {
        attributes.SetHat(hatId);
        var kittyHats = GetComponentInChildren<KittyHats>();
        if (kittyHats != null)
        {
            kittyHats.ShowHat(attributes.hatId, true);
        }

        if (save)
        {
            PlayerKitties.Instance.SaveCats(false);
        }

        if (onHatGiven != null)
        {
            onHatGiven(this);
        }
    }

    public void RemoveHatFromKitty(bool save = true)
    {
        attributes.SetHat(string.Empty);
        var kittyHats = GetComponentInChildren<KittyHats>();
        if (kittyHats != null)
        {
            kittyHats.HideHats();
        }

        if (save)
        {
            PlayerKitties.Instance.SaveCats(false);
        }
    }

    public void HideCat()
    {
        if (this == null)
        {
            return;
        }
        var meshList = GetComponentsInChildren<Renderer>();
        for (var i = 0; i < meshList.Length; i++)
        {
            meshList[i].enabled = false;
        }

        var projector = GetComponentInChildren<Projector>();
        if (projector != null)
        {
            projector.enabled = false;
        }

        animator.enabled = false;
        navMeshAgent.enabled = false;

    }
    public void ShowCat()
    {
        if (this == null)
        {
            return;
        }
        var meshList = GetComponentsInChildren<Renderer>();
        for (var i = 0; i < meshList.Length; i++)
        {
            meshList[i].enabled = true;
        }

        var projector = GetComponentInChildren<Projector>();
        if (projector != null)
        {
            projector.enabled = true;
        }
        animator.enabled = true;
        navMeshAgent.enabled = true;
    }


}
