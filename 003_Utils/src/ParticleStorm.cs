using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// One reward storm, spawned by ParticleStorms: copies of the particle image leave the start point
/// one after another, fly to the target, take the death tint as they land, and the storm destroys
/// itself after the last one.
/// </summary>
public class ParticleStorm : MonoBehaviour
{
    [SerializeField, Tooltip("Particle template, a child of the storm. It stays hidden; each particle is a copy.")]
    private ManagedImage particle = null;
    [SerializeField] private float flightTime = 0.8f;
    [SerializeField] private float spawnInterval = 0.05f;
    [SerializeField, Tooltip("How far from the start point particles may appear.")]
    private float spread = 0.5f;

    private Vector3 start;
    private Vector3 target;
    private int particleCount;

    /// <summary>
    /// The world anchor only decides the storm's layer, which ParticleStorms sets.
    /// </summary>
    public void Init(Vector3 start, Vector3 target, int particleCount, Transform worldAnchor)
    {
        this.start = start;
        this.target = target;
        this.particleCount = particleCount;
    }

    /// <summary>
    /// A null sprite keeps the template's own sprite.
    /// </summary>
    public void ConfigureStorm(Sprite sprite, Color deathTint)
    {
        if (sprite != null)
        {
            particle.SetSprite(sprite);
        }
        StartCoroutine(StormIE(deathTint));
    }

    public void ConfigureStorm(ManagedSprite.ParameterWrapper sprite, Color deathTint)
    {
        particle.SetSprite(sprite);
        StartCoroutine(StormIE(deathTint));
    }

    IEnumerator StormIE(Color deathTint)
    {
        particle.gameObject.SetActive(false);
        for (int i = 0; i < particleCount; i++)
        {
            ManagedImage copy = Instantiate(particle, transform);
            copy.gameObject.SetActive(true);
            copy.transform.position = start + new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread), 0.0f);
            copy.transform.DOMove(target, flightTime).OnComplete(() => copy.color = deathTint);
            yield return new WaitForSeconds(spawnInterval);
        }

        yield return new WaitForSeconds(flightTime);
        Destroy(gameObject);
    }
}
