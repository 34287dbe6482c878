using UnityEngine;

/// <summary>
/// After properly setting your instance up the Singleton can be called in a static way from anywhere using Example.Instance "method called";
/// </summary>
[DisallowMultipleComponent]
public abstract class BetterSingleton<T> : MonoBehaviour where T:MonoBehaviour
{
    /// <summary>
    /// Once the registered instance is destroyed, later null reads skip the error log, for example
    /// during shutdown.
    /// </summary>
    private static bool wasDestroyed = false;

    private static T instance;

    public static T Instance
    {
        get
        {
            // A null read before any registration logs an error, which points to script execution
            // order.
            if (instance == null && wasDestroyed == false)
                Debug.LogError("Singleton is being called before Registration. Investigate script execution order");
            return instance;
        }
    }

    protected static bool InstanceIsNull
    {
        get { return instance == null; }
    }

    protected virtual bool DestroyGameObject
    {
        get { return false; }
    }
    
	/// <summary>
	/// Registration happens in Awake, so Instance is set before any Start runs.
	/// </summary>
	void Awake ()
    {
        Register();
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static state, so removing a duplicate leaves the
        // real one in place.
        if (instance == this)
        {
            wasDestroyed = true;
            Deinitialize();
            instance = null;
        }
    }

    /// <summary>
    /// The first instance wins; a second is destroyed, either its whole GameObject or just this
    /// component.
    /// </summary>
    protected virtual void Register()
    {
        if (instance == null)
        {
            instance = this as T;
            Initialize();
        }
        else if (instance != this)
        {
            //there's two instances within the scene trying to be registered. Make sure all data is properly stored

            Debug.LogError("Duplicate Singleton '" + GetType().Name + "' is attempting to Register. Removing singleton" +
                " script from GameObject: '" + gameObject.name + "'");

            if (DestroyGameObject)
                Destroy(gameObject); //note: if you do this you may need to extend this and create a new singleton class with unique properties that are not shared between scenes
            else
                Destroy(this);
        }
    }
    /// <summary>
    /// Runs once, right after this object becomes the instance.
    /// </summary>
    protected virtual void Initialize()
    {

    }

    protected virtual void Deinitialize()
    {
        
    }
}
