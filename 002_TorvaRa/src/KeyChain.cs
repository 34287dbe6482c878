/// <summary>
/// Stands in for a key-value store on this platform: each method only logs a warning, nothing is
/// stored or deleted, and GetKeyChainValue hands back the caller's default value.
/// </summary>
public class KeyChain
{
    public static string GetKeyChainValue(string key, string defaultValue = null)
    {
        UnityEngine.Debug.LogWarning("KeyChain utility not supported on this platform, responding with default value.");
        return defaultValue;
    }

    public static void SetKeyChainValue(string key, string value)
    {
        UnityEngine.Debug.LogWarning("KeyChain utility not supported on this platform.");
    }

    public static void DeleteKeyChainUser(string key)
    {
        UnityEngine.Debug.LogWarning("KeyChain utility not supported on this platform.");
    }
}
