using System;
using UnityEngine;

/// <summary>
/// A wrapper around Unity's built in PropertyAttribute class. Used to determine if a property is to display a list of the enum type supplied to the constructor.
/// </summary>
public class EnumListAttribute : PropertyAttribute
{
    public Type enumType;
    public EnumListAttribute(Type enumType)
    {
        // Stored so the drawer knows which enum's values to list.
        this.enumType = enumType;
    }
}
