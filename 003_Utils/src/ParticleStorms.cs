/*
 * A singleton that spawns particle storms flying from a screen position to a target transform,
 * with one method per reward kind. Each method picks a prefab, a target, a name and a sprite
 * source, then calls one of two SpawnStorm overloads. The overloads differ only in whether they
 * take a Sprite or a sprite parameter wrapper. Coin, gem, XP, hardware and treat storms, and the
 * first candy method, use fixed anchors; the rest take a target from the caller. Awake caches the
 * UI camera and the hardware button that the spawn methods rely on.
 */
using UnityEngine;

public class ParticleStorms : Singleton<ParticleStorms>
{
    /// <summary>
    /// Preset particle counts for callers. LargeCount is also the reward size at which
    /// GetParticleCountForRewardSize reaches its maximum.
    /// </summary>
    public const int TinyCount = 1;
    public const int SmallCount = 32;
    public const int MediumCount = 64;
    public const int LargeCount = 128;

    /// <summary>
    /// These become the GameObject names of the spawned storm instances.
    /// </summary>
    private const string CoinStorm = "CoinStorm";
    private const string GemStorm = "GemStorm";
    private const string XPStorm = "XPStorm";
    private const string HardwareStorm = "HardwareStorm";
    private const string TreatStorm = "TreatStorm";
    private const string CardStorm = "CardStorm";
    private const string CandyStorm = "CandyStorm";
    private const string ChristmasCandyStorm = "ChristmasCandyStorm";
    private const string SmallGiftStorm = "SmallGiftStorm";
    private const string MediumGiftStorm = "MediumGiftStorm";
    private const string LargeGiftStorm = "LargeGiftStorm";
    private const string RibbonStorm = "RibbonStorm";
    private const string EggStorm = "EggStorm";

    [Header("Prefabs")]
    [Tooltip("Prefab representing the coin storm.")][SerializeField] private ParticleStorm coinPrefab = null;
    [Tooltip("Prefab representing the gem storm.")][SerializeField] private ParticleStorm gemPrefab = null;
    [Tooltip("Prefab representing the star storm.")][SerializeField] private ParticleStorm starPrefab = null;
    [Tooltip("Prefab representing the hardware storm.")] [SerializeField] private ParticleStorm hardwarePrefab = null;
    [Tooltip("Prefab representing the treats storm.")] [SerializeField] private ParticleStorm treatsPrefab = null;
    [Tooltip("Prefab representing the cards storm")] [SerializeField] private ParticleStorm cardsPrefab = null;
    [SerializeField] private ParticleStorm candyPrefab = null;
    [SerializeField] private ParticleStorm christmasCandyPrefab = null;
    [SerializeField] private ParticleStorm smallGiftStormPrefab = null;
    [SerializeField] private ParticleStorm mediumGiftStormPrefab = null;
    [SerializeField] private ParticleStorm largeGiftStormPrefab = null;
    [SerializeField] private ParticleStorm ribbonPrefab = null;
    [SerializeField] private ParticleStorm easterEggPrefab = null;

    [Header("Transforms")]
    [Tooltip("Transform anchor marking the target for coins")][SerializeField] private Transform coinTarget = null;
    [Tooltip("Transform anchor markng the target for gems")] [SerializeField] private Transform gemTarget = null;
    [Tooltip("Transform anchor markng the target for stars")] [SerializeField] private Transform starTarget = null;
    [Tooltip("Transform anchor markng the target for hardware")] [SerializeField] private Transform hardwareTarget = null;
    /// <summary>
    /// Fetched in Awake from hardwareTarget and pulsed whenever a hardware storm is spawned.
    /// </summary>
    private KittyButton hardwareTargetButton = null;
    [Tooltip("Transform anchor markng the target for treats")] [SerializeField] private Transform treatsTarget = null;
    [Tooltip("Transorm anchor marking the target for cards")] [SerializeField] private Transform cardsTarget = null;
    [Tooltip("Transorm anchor marking the target for candy")] [SerializeField] private Transform candyTarget = null;

    /// <summary>
    /// Cached in Awake. Both SpawnStorm overloads check it before spawning.
    /// </summary>
    private Camera uiCamera = null;

    protected override void Awake()
    {
        base.Awake();
        // Looks up the scene object named UICamera and takes its Camera component.
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
        // SpawnHardwareStorm calls TimedPulse on this button, so hardwareTarget is expected to
        // carry a KittyButton.
        hardwareTargetButton = hardwareTarget.GetComponent<KittyButton>();
    }

    public void SpawnCoinStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(coinPrefab, coinTarget, screenPos, CoinStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnGemStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(gemPrefab, gemTarget, screenPos, GemStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnXPStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(starPrefab, starTarget, screenPos, XPStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnHardwareStorm(Vector3 screenPos, int particleCount, MaterialItem hardware, Transform worldAnchor = null)
    {
        // Pulses the hardware button for two seconds while the storm flies toward it.
        hardwareTargetButton.TimedPulse(2.0f);
        // Builds a sprite wrapper from the hardware item, with the transparent sprite as a
        // fallback.
        SpawnStorm(hardwarePrefab, hardwareTarget, screenPos, HardwareStorm, particleCount, ManagedSprite.GetParameterWrapper(hardware, SpriteManager.TransparentSprite), Color.white, worldAnchor);
    }

    public void SpawnTreatsStorm(Vector3 screenPos, int particleCount, TreatItem treat, Transform worldAnchor = null)
    {
        SpawnStorm(treatsPrefab, treatsTarget, screenPos, TreatStorm, particleCount, ManagedSprite.GetParameterWrapper(treat, SpriteManager.TransparentSprite), Color.white, worldAnchor);
    }

    public void SpawnCardStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        // Only the card storm falls back to a default anchor. The other caller-target methods pass
        // the target through unchanged.
        if (target == null)
            target = cardsTarget;

        SpawnStorm(cardsPrefab, target, screenPos, CardStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnCandyStorm(Vector3 screenPos, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(candyPrefab, candyTarget, screenPos, CandyStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    /// <summary>
    /// An overload of the fixed-anchor version above that sends the candy toward a target the
    /// caller chooses.
    /// </summary>
    public void SpawnCandyStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(candyPrefab, target, screenPos, CandyStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnChristmasCandyStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(christmasCandyPrefab, target, screenPos, ChristmasCandyStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnSmallGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(smallGiftStormPrefab, target, screenPos, SmallGiftStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnMediumGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(mediumGiftStormPrefab, target, screenPos, MediumGiftStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnLargeGiftStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(largeGiftStormPrefab, target, screenPos, LargeGiftStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnRibbonStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(ribbonPrefab, target, screenPos, RibbonStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    public void SpawnEasterEggStorm(Vector3 screenPos, Transform target, int particleCount, Transform worldAnchor = null)
    {
        SpawnStorm(easterEggPrefab, target, screenPos, EggStorm, particleCount, (Sprite)null, Color.white, worldAnchor);
    }

    private void SpawnStorm(ParticleStorm stormPrefab, Transform target, Vector3 spawnPos, string name, int particleCount, Sprite sprite, Color deathTint, Transform worldAnchor)
    {
        if (uiCamera == null)
        {
            Debug.LogError("Unable to trigger storm, no UICamera was found.");
            return;
        }

        // Each storm is a new child of this manager.
        ParticleStorm storm = Instantiate(stormPrefab, transform);
        storm.name = name;

        // Sets depth to the midpoint of the UI camera's clip range. For example, near 0.3 and far
        // 1000 give 500.15, so the screen point becomes a world point at that distance.
        spawnPos.z = Mathf.Lerp(uiCamera.nearClipPlane, uiCamera.farClipPlane, 0.5f);
        // Init receives the world start point, the target's world position, the particle count and
        // the optional world anchor.
        storm.Init(uiCamera.ScreenToWorldPoint(spawnPos), target.position, particleCount, worldAnchor);
        storm.ConfigureStorm(sprite, deathTint);

        // Storms without a world anchor go on the UIParticle layer, and anchored storms go on the
        // UI layer.
        storm.gameObject.SetLayer(worldAnchor == null ? LayerMask.NameToLayer("UIParticle") : LayerMask.NameToLayer("UI"), true);
    }

    /// <summary>
    /// Follows the same steps as the Sprite overload, but configures the storm from a sprite
    /// parameter wrapper.
    /// </summary>
    private void SpawnStorm(ParticleStorm stormPrefab, Transform target, Vector3 spawnPos, string name, int particleCount, ManagedSprite.ParameterWrapper spriteParameterWrapper, Color deathTint, Transform worldAnchor)
    {
        if (uiCamera == null)
        {
            Debug.LogError("Unable to trigger storm, no UICamera was found.");
            return;
        }

        ParticleStorm storm = Instantiate(stormPrefab, transform);
        storm.name = name;

        spawnPos.z = Mathf.Lerp(uiCamera.nearClipPlane, uiCamera.farClipPlane, 0.5f);
        storm.Init(uiCamera.ScreenToWorldPoint(spawnPos), target.position, particleCount, worldAnchor);
        storm.ConfigureStorm(spriteParameterWrapper, deathTint);

        storm.gameObject.SetLayer(worldAnchor == null ? LayerMask.NameToLayer("UIParticle") : LayerMask.NameToLayer("UI"), true);
    }

    /// <summary>
    /// Maps a reward amount onto 3 to 8 particles. InverseLerp clamps the ratio to 0..1, then the
    /// lerped value is rounded up. For example, 32 gives 0.25, then 4.25, then 5; 0 gives 3;
    /// anything at or above 128 gives 8.
    /// </summary>
    public static int GetParticleCountForRewardSize(int rewardCount)
    {
        float ratio = Mathf.InverseLerp(0, ParticleStorms.LargeCount, rewardCount);
        return Mathf.CeilToInt(Mathf.Lerp(3, 8, ratio));
    }
}
