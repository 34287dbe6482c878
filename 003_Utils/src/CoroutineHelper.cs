/*
 * Provides a lazily created object that survives scene loads and can host coroutines, plus a wait
 * that counts real time instead of scaled game time.
 */
using System.Collections;
using UnityEngine;

public class CoroutineHelper : MonoBehaviour  
{ 
    // Singleton to ensure only one instance of this object exists.
    private static CoroutineHelper _instance;
    public static CoroutineHelper Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject();
                _instance = obj.AddComponent<CoroutineHelper>();
                obj.name = "CoroutineHelper";
                DontDestroyOnLoad(obj); // Persist this object across scenes
            }
            return _instance;
        }
    }
    
    public static IEnumerator WaitForRealSeconds(float time)
    {
        float start = Time.realtimeSinceStartup;
        
        // Yields one frame at a time until the given real seconds have passed; zero or negative
        // time finishes at the first check without yielding.
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
