/*
 * Validates a support request on the client and posts it to the "support" endpoint with device
 * metadata attached. The outcome is reported once through a callback. SendSupportRequest checks
 * for a current user, then the email, then the message, and stops at the first failure. Only when
 * all three pass does it build the request and post it.
 */
using System.Text.RegularExpressions;
using TorvaRa.Networking.Support;
using UnityEngine;

namespace TorvaRa.Networking
{
	using UserIdentification;
	public static class MKSupport
	{
	#region Methods

		public enum Error
		{
			None = 0,
			BadEmail = 1,
			BadMessage = 2,
			RequestFailed = 3,
			MaxTicketLimit = 4,
			NoUser = 5,
		}
		static readonly Regex emailRegex = new Regex (@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");

		public delegate void SupportResultDelegate (bool success, Error error);


		/// <summary>
		/// The callback may be null, in which case every outcome is dropped. Checks run in the
		/// order NoUser, BadEmail, BadMessage, so input with both a bad email and a bad message
		/// reports only BadEmail.
		/// </summary>
		public static void SendSupportRequest (string email, string message, SupportResultDelegate callback)
		{
			if (MKUserID.CurrentUser == null)
			{
				if (callback != null) callback (false, Error.NoUser);
				return;
			}

			Error e = ValidateEmail (email);
			if (e != Error.None)
			{
				if (callback != null) callback (false, e);
				return;
			}

			e = ValidateMessage (message);
			if (e != Error.None)
			{
				if (callback != null) callback (false, e);
				return;
			}

			MinoLio.SendPostRequest ("support", null, new MKRequestSupport (email, message, GenerateMetaData ()), result => {
				if (result.IsError)
				{
					// The server's error text is compared exactly; only that one string maps to
					// MaxTicketLimit, and any other error becomes RequestFailed.
					if (callback != null)
						callback (false, result.error == "Open support ticket limit reached." ? Error.MaxTicketLimit : Error.RequestFailed);
				}
				else
				{
					if (callback != null)
						callback (true, Error.None);
				}
			});
		}

		static Error ValidateMessage(string message) {
			// Null or empty text fails, as does anything over 1000 characters; exactly 1000
			// passes.
			if (string.IsNullOrEmpty(message) || message.Length > 1000)
				return Error.BadMessage;
			return Error.None;
		}

		static Error ValidateEmail(string email) {
			if (string.IsNullOrEmpty(email))
				return Error.BadEmail;
			// Any exception thrown while matching is reported as a bad address rather than
			// propagated.
			try {
				return emailRegex.IsMatch (email) ? Error.None : Error.BadEmail;
			} catch {
				return Error.BadEmail;
			}
		}

		static MetaData GenerateMetaData ()
		{
			return new MetaData () {
				model = SystemInfo.deviceModel,
				gfxDeviceId = SystemInfo.graphicsDeviceID,
				gfxDeviceVendorId = SystemInfo.graphicsDeviceVendorID,
				gfxMemory = SystemInfo.graphicsMemorySize,
				systemMemory = SystemInfo.systemMemorySize,
				processor = SystemInfo.processorType,
				source = string.Format ("{0} :: {1}", Application.installMode, Application.installerName),
			};
		}

	#endregion
	}
}
