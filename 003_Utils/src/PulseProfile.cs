/*
 * An asset holding a pulse animation's curve, period and scale, set in the inspector and exposed
 * read-only.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Pulse Profile")]
public class PulseProfile : ScriptableObject
{
    [SerializeField]
    private AnimationCurve pulseCurve;
    [SerializeField]
    private float pulsePeriod;
    [SerializeField]
    private float pulseScale;

    public AnimationCurve PulseCurve
    {
        get
        {
            return pulseCurve;
        }
    }

    public float PulsePeriod
    {
        get
        {
            return pulsePeriod;
        }
    }

    public float PulseScale
    {
        get
        {
            return pulseScale;
        }
    }
}
