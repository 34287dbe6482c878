/*
 * Sends a completed Unity IAP purchase to the IAP verification server and reports whether the
 * receipt passed. It also reports whether the purchase should be forwarded to AppsFlyer. The
 * request copies the receipt, product id, transaction id, localized price and currency from the
 * purchase, plus the app's bundle identifier. Both response branches invoke the callback, and a
 * request error reports the purchase as not verified and not to be forwarded.
 */
using UnityEngine;
using UnityEngine.Purchasing;

using Newtonsoft.Json;


using TorvaRa.Networking.IAPValidation;

namespace TorvaRa.Networking
{
    public static class MKReceiptValidation
    {
        /// <summary>
        /// validateWithAppsFlyer carries the server's sendToAppsFlyer flag and is false whenever
        /// the request fails or the body does not parse.
        /// </summary>
        public delegate void VerificationCallback(bool verified, bool validateWithAppsFlyer);
        
        public static void VerifyReceipt(PurchaseEventArgs purchase, VerificationCallback callback)
        {
            MKRequestIAPValidate request = new MKRequestIAPValidate
            {
                receipt = purchase.purchasedProduct.receipt,
                bundleId = Application.identifier,
                isoCurrencyCode = purchase.purchasedProduct.metadata.isoCurrencyCode,
                localizedAmount = purchase.purchasedProduct.metadata.localizedPrice,
                productId = purchase.purchasedProduct.definition.id,
                unityTransactionId = purchase.purchasedProduct.transactionID,
            };

            // Unlike the other services here, this call names ServerType.IAPVerification
            // explicitly through the wider SendPostRequest overload.
            MinoLio.SendPostRequest(ServerType.IAPVerification, "validation", null, request, (response) =>
            {
                if (response.IsError)
                {
                    if (MinoLioLogSettings.Instance.IAPVerification != LoggingMode.None)
                    {
                        Debug.Log("[MKReceiptValidation] Error verifying reciept: " + response.IsError);
                    }

                    // Not validated
                    callback(false, false);
                }
                else
                {
                    // Check our result
                    var json = JsonConvert.DeserializeObject<MKIAPValidationRepsonse>(response.json);

                    // The verdict is logged only in Verbose mode, and only when the body parsed.
                    if (json != null && MinoLioLogSettings.Instance.IAPVerification == LoggingMode.Verbose)
                    {
                        Debug.Log("[MKReceiptValidation] Verification result: " + json.result);
                    }

                    // Only a success result verifies the purchase; any other result, or a response
                    // that does not parse, rejects it.
                    callback(json != null && (json.result == VerificationResult.SuccessProduction || json.result == VerificationResult.SuccessSandbox), json != null && json.sendToAppsFlyer);
                }
            });
        }
    }
}
