using UnityEngine;

/// <summary>
/// Represents a single toy interaction. Is responsible for configuring the kitty and handling everything else
/// </summary>
public abstract class ToyInteraction : MonoBehaviour
{
    /// <summary>
    /// Subclasses set this once Configure finishes so per-frame logic ignores frames before setup.
    /// </summary>
    protected bool configured;
    [SerializeField] private Transform cameraPos;

    /// <summary>
    /// Called by the toy interaction manager after the interaction is instantiated
    /// </summary>
    /// <param name="attributes">kitty attributes</param>
    public virtual void Configure(CustomKittyAttributes attributes)
    {
        //set the camera to match the config
        Camera.main.transform.position = cameraPos.transform.position;
        // Camera.main must exist. Overrides call this first so rays cast from the camera use the
        // new pose.
        Camera.main.transform.rotation = cameraPos.transform.rotation;
    }

    protected void InteractionComplete()
    {
        // Loading Home replaces this scene and ends the interaction.
        ToyInteractionManager.Instance.CompleteToyInteraction();
    }
}
