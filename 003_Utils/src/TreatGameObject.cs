using UnityEngine;

/// <summary>
/// One treat object on the TreatCanvas, shown and hidden as a whole.
/// </summary>
[System.Serializable]
public struct TreatGameObject
{
    public GameObject obj;
}
