/*
 * Holds three renderers assigned in the Inspector, for the main texture, the no-outline texture
 * and the eyes, and exposes each of them read-only.
 */
using UnityEngine;

public class CustomKittyRenderers : MonoBehaviour {

    [SerializeField]
    private Renderer mainTextureRenderer;
    [SerializeField]
    private Renderer noOutlineTextureRenderer;
    [SerializeField]
    private Renderer eyeTextureRenderer;
    
    public Renderer MainTextureRenderer { get { return mainTextureRenderer; } }
    public Renderer NoOutlineTextureRenderer { get { return noOutlineTextureRenderer; } }
    public Renderer EyeTextureRenderer { get { return eyeTextureRenderer; } }
}
