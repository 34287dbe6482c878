/*
 * Sets up the AppsFlyer SDK in a singleton that lives across scene loads, then forwards Unity IAP
 * purchases to it for receipt checks. Initialize sets debug and sandbox mode from the build type
 * and registers the app ID and callback object before calling init. OnProcessPurchase takes price,
 * currency and store ID from the product, unwraps the receipt JSON twice, and passes the payload
 * and signature with the public key to validateReceipt.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;

public class AppsFlyerController : PersistentSingleton<AppsFlyerController>
{

    private bool tokenSent = false;

    private string androidPublicKey = string.Empty;

    public bool EnableDebug = false;

	/// <summary>
	/// The validation listener and init both get this name, so they report to the same receiver
	/// object.
	/// </summary>
	private string appsFlyerTrackerCallbacks = "AppsFlyerTrackerCallbacks";


	
	protected override void Initialize()
    {
        AppsFlyer.setAppsFlyerKey("N/A");
        AppsFlyer.setIsDebug(Debug.isDebugBuild);
        AppsFlyer.setIsSandbox(Debug.isDebugBuild);
        // An empty key only writes a log line; setup still carries on.
        if (androidPublicKey.Equals(string.Empty))
        {
            Log("[Android] No public key found, receipt validation won't work.");
        }

		AppsFlyer.setAppID(Application.identifier);
		AppsFlyer.loadConversionData("AppsFlyerController");
		AppsFlyer.createValidateInAppListener(appsFlyerTrackerCallbacks, "onInAppBillingSuccess", "onInAppBillingFailure");
		AppsFlyer.init("N/A", appsFlyerTrackerCallbacks);

    }

	 public void OnProcessPurchase(PurchaseEventArgs purchaseEventArgs) {
        string price = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString;
        string currencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;
        string eventId = purchaseEventArgs.purchasedProduct.definition.storeSpecificId;

        Dictionary<string, string> additionalParameters = new Dictionary<string, string>{{"store_specific_id", eventId}};
        // If the receipt does not decode to a JSON object, the purchase is dropped and nothing is
        // sent for validation.
        Dictionary<string, object> dict = MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt) as Dictionary<string, object>;
        if (dict == null) {
            return;
        }

        // Payload is itself a JSON string holding the store's json and signature fields, so it is
        // decoded again.
        string payload = (string) dict["Payload"];

        Dictionary<string, object> pDict = MiniJson.JsonDecode (payload) as Dictionary<string, object>;
        string payloadJson = (string)pDict["json"];
        string payloadSignature = (string)pDict["signature"];

        Log("[Device: Android] Validating receipt... \nPayload: " + payloadJson + "\nSignature: " + payloadSignature);
			AppsFlyer.validateReceipt(androidPublicKey, payloadJson, payloadSignature, price, currencyCode, additionalParameters);
       
    }

    protected void Update()
    {
    }

    public void RegisterUninstallToken(string token)
    {
    }

	void Log(object message)
	{
		// Messages are written only when EnableDebug is set, and each gets an [AppsFlyer] prefix.
		if (EnableDebug)
		{
			Debug.Log("[AppsFlyer] - " + message);
		}
	}
}
