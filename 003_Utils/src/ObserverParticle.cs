/*
 * Restarts a set of particle systems whenever a named integer observable changes, or only when it
 * rises if increaseOnly is set. It subscribes in Start, keeps the last seen value to tell rises
 * from drops, and unsubscribes when destroyed.
 */
using UnityEngine;

public class ObserverParticle : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Target value, such as PlayerCurrency.Coins")]
    private string target;

    [SerializeField]
    [Tooltip("If true, particles will only trigger on increases of target value.")]
    private bool increaseOnly;

    [SerializeField]
    [Tooltip("Particles to trigger.")]
    private ParticleSystem[] particles;

    private int prevValue;
    private Observable<int> observable;

    private void Start()
    {
        observable = Observable<int>.Find(target);
        observable.AddObserver(OnValueChanged);
        prevValue = observable.Value;
    }

    private void OnDestroy()
    {
        if (observable != null)
        {
            observable.RemoveObserver(OnValueChanged);
        }
    }

    private void OnValueChanged()
    {
        if (observable == null) { return; }

        bool increased = observable.Value > prevValue;
        prevValue = observable.Value;

        if (!increaseOnly || increased)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                // Stopping before Play restarts systems that are already playing, so each change
                // gives a fresh burst.
                particles[i].Stop();
                particles[i].Play();
            }
        }
    }
}
