// Stand-in for the AppsFlyer attribution SDK: no tracking service here, so calls are only logged and receipts are never validated.
using System.Collections.Generic;
using UnityEngine;

public static partial class AppsFlyer
{
	public static void setAppsFlyerKey(string key)
	{
	}

	public static void setIsDebug(bool isDebug)
	{
	}

	public static void setIsSandbox(bool isSandbox)
	{
	}

	public static void setAppID(string appId)
	{
	}

	public static void loadConversionData(string callbackObject)
	{
	}

	public static void createValidateInAppListener(string callbackObject, string validateCallback, string validateErrorCallback)
	{
	}

	public static void init(string key, string callbackObject)
	{
		Debug.Log("[AppsFlyer] init: no tracking service");
	}

	public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
	{
		Debug.Log("[AppsFlyer] receipt not validated: no validation service");
	}
}
