using UnityEngine;

/// <summary>
/// The scene objects for one treat: key is the TreatItem's TreatId, items the prefab names under
/// Prefabs/Treats/ (one is picked per treat given), particles the effects played while it is eaten.
/// </summary>
[System.Serializable]
public struct TreatObject
{
    public string key;
    public string[] items;
    public ParticleSystem[] particles;
}
