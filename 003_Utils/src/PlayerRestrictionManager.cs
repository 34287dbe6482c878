/*
 * Publishes the most recently awakened instance through the static Instance property.
 */
using UnityEngine;
using UnityEngine.Events;
using TorvaRa;

public class PlayerRestrictionManager : MonoBehaviour
{
    public static PlayerRestrictionManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }
}
