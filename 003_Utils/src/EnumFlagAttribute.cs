using UnityEngine;

/// <summary>
/// A wrapper around Unity's built in PropertyAttribute class. Used to determine if a property is to use the default enum editor inspection or display each enum as a flag.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{
	/// <summary>
	/// Carries no data; only its presence on a field matters.
	/// </summary>
	public EnumFlagAttribute() { }
}
