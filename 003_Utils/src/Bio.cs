/*
 * Serializable value type holding four free-text profile strings; the constructor copies each
 * argument into the field of the same name unchanged.
 */
using System;

[Serializable]
public struct Bio
{
	#region Member Variables

	public string interests;	
	public string personalities;
	public string favouriteFoods;
	public string favouriteToys;

	#endregion

	#region Constructor

	public Bio(string interests, string personalities, string favouriteFoods, string favouriteToys)
	{
		this.interests = interests;
		this.personalities = personalities;
		this.favouriteFoods = favouriteFoods;
		this.favouriteToys = favouriteToys;
	}

	#endregion

}
