/*
 * Decorative container that spins its light rays clockwise at 50 degrees per second of unscaled
 * time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

public class SpecialsContainerPanel : MonoBehaviour
{
    [SerializeField]
    Image lightRays;

    [SerializeField]
    TextMeshProUGUI title;

    [SerializeField]
    TextMeshProUGUI description;

    private void Update()
    {
        if (lightRays != null)
            lightRays.transform.Rotate(0, 0, -50.0f * Time.unscaledDeltaTime);
    }
}
