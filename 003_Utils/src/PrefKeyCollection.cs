/*
 * A ScriptableObject asset listing preference keys with their MKUserData value types.
 * MinoLioLoader walks Keys and recovers each non-empty key that is missing.
 */
using System.Collections.Generic;
using TorvaRa.Networking.UserData;
using UnityEngine;

[CreateAssetMenu(menuName = "TorvaRa/MinoLio/PrefKeyCollection")]
public class PrefKeyCollection : ScriptableObject
{
    [System.Serializable]
    public struct PrefKey
    {
        public string key;
        public MKUserData.ValueTypes type;
    }

    [SerializeField]
    private List<PrefKey> keys;

    public List<PrefKey> Keys
    {
        get
        {
            return keys;
        }
    }
}
