/*
 * Base asset for kitty parts that exposes a serialised id and friendly name read-only; subclasses
 * add the part's own data.
 */
using UnityEngine;

public abstract class KittyComponent : ScriptableObject
{
    [SerializeField]
    protected string componentId;
    [SerializeField]
    protected string friendlyName;

    public string ComponentId
    {
        get
        {
            return componentId;
        }
    }

    public string FriendlyName
    {
        get
        {
            return friendlyName;
        }
    }
}
