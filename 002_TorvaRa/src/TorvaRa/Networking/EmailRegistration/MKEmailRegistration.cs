/*
 * Sends three email registration requests (register, verify and status check) through
 * MinoLio.SendPostRequest. All three go to the same "emailregistration" endpoint, and only the
 * request body type tells them apart. Each method builds its request object, posts it and answers
 * from the response callback, logging errors under an [EmailRegistration] prefix. No state is kept
 * between calls, so the calls can be made in any order.
 */
using UnityEngine;

using Newtonsoft.Json;


namespace TorvaRa.Networking.EmailRegistration
{
    public class MKEmailRegistration
    {
        public delegate void RegistrationStatusDelegate(EmailStatus status);

        public static void RegisterEmail(string email, string firstName, string lastName, bool sendVerificationEmail, SuccessFailDelegate callback)
        {
            var rb = new MKRequestRegisterEmail(email, firstName, lastName, sendVerificationEmail);
            MinoLio.SendPostRequest("emailregistration", null, rb, (result) =>
            {
                if (result.IsError)
                {
                    Debug.LogError("[EmailRegistration] Error registering email: " + result.error);
                }
                // Success means only that the request did not error, because the response body is
                // never read; a null callback is allowed and simply skipped.
                if (callback != null) callback(!result.IsError);
            });
        }

        public static void VerifyEmail(string email, string verificationCode, SuccessFailDelegate callback)
        {
            var rb = new MKRequestEmailVerify(email, verificationCode);
            MinoLio.SendPostRequest("emailregistration", null, rb, (result) =>
            {
                if (result.IsError)
                {
                    Debug.LogError("[EmailRegistration] Error verifying email: " + result.error);
                }

                if (callback != null) callback(!result.IsError);
            });
        }

        public static void CheckEmailStatus(string email, RegistrationStatusDelegate callback)
        {
            var rb = new MKRequestEmailStatus(email);
            // Unlike the two methods above, this callback fires only on success, so an error
            // reports nothing back to the caller.
            MinoLio.SendPostRequest("emailregistration", null, rb, (result) =>
            {
                if (result.IsError)
                {
                    Debug.LogError("[EmailRegistration] Error checking email status: " + result.error);
                }
                else
                {
                    // The response body is parsed as an EmailStatus and handed over as is.
                    var state = JsonConvert.DeserializeObject<EmailStatus>(result.json);
                    callback(state);
                }
            });
        }
    }
}
