/*
 * Before the first scene loads, creates one hidden object that survives scene changes and carries
 * this component. Its Awake runs during AddComponent and fills static properties with the layer
 * indices named in Utils.LayerMasks, so any code can read them.
 */
using UnityEngine;

public class Layer : MonoBehaviour
{
    public static int Default
    {
        get;
        private set;
    }

    public static int IgnoreRaycast
    {
        get;
        private set;
    }

    public static int UI
    {
        get;
        private set;
    }

    public static int UIParticle
    {
        get;
        private set;
    }

    private void Awake()
    {
        // NameToLayer yields -1 for a name that is not defined in the project's layers.
        Default = LayerMask.NameToLayer(Utils.LayerMasks.Default);
        IgnoreRaycast = LayerMask.NameToLayer(Utils.LayerMasks.IgnoreRaycast);
        UI = LayerMask.NameToLayer(Utils.LayerMasks.UI);
        UIParticle = LayerMask.NameToLayer(Utils.LayerMasks.UIParticle);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        var gameObject = new GameObject("Layer");
        gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        DontDestroyOnLoad(gameObject);
        gameObject.AddComponent<Layer>();
    }
}
