/*
 * Abstract component base; subclasses receive a Normal or Story quest type through SetType.
 */
using UnityEngine;

public abstract class QuestTypeSensitive : MonoBehaviour
{    
    public enum Type
    {
        Normal,
        Story
    }

    public abstract void SetType(Type type);
}
