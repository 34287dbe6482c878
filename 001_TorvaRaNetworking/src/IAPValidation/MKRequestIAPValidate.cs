/*
 * Request and response shapes for validating an in-app purchase receipt and marking an item
 * redeemed, with the verification outcomes a response can carry.
 */
using TorvaRa.Networking;

namespace TorvaRa.Networking.IAPValidation {
	/// <summary>
	/// Values follow declaration order, so adding members at the end keeps existing numbers stable.
	/// </summary>
	public enum VerificationResult {
		SuccessProduction,
		SuccessSandbox,
		Failure,
		Unknown,
		FailureSandbox,
		IncorrectProject,
		AlreadyValidated
	}
	
	public class MKRequestIAPValidate : MKRequestBody {
		public string receipt;
		public string isoCurrencyCode;
		public decimal localizedAmount;
		public string productId;
		public string unityTransactionId;
		public string bundleId;
	}
	
	public class MKRequestItemRedeemed : MKRequestBody {
		public long unityTransactionId;
	}
	
	public class MKIAPValidationRepsonse {
		public VerificationResult result;
		public string transactionId;
		public bool sendToAppsFlyer;
	}
}
