/*
 * Redeems content codes with the server. It keeps a JSON list in MKUserData of codes already
 * redeemed on this device, so a repeat is refused locally without a request. The list is loaded
 * lazily on the first RequestContent call and appended after each successful redemption. The
 * callback receives either an error string or the parsed content, never both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking.ContentCodes
{
    public static class MKContentCodes
    {
        public delegate void ContentCodeDelegate(string error, MKContentCode content);

        private const string REDEEMED_CODES_LIST_KEY = "MinoLio_ContentCodes_Redeemed";

        private static List<string> redeemedIds;

        public static void RequestContent(string contentCode, ContentCodeDelegate onComplete)
        {
            // Codes are compared and stored upper-cased, so "abc1" and "ABC1" count as the same
            // code.
            contentCode = contentCode.ToUpper();

            if (redeemedIds == null)
            {
                var rawIds = MKUserData.GetString(REDEEMED_CODES_LIST_KEY, string.Empty);
                if (string.IsNullOrEmpty(rawIds))
                {
                    redeemedIds = new List<string>();
                }
                else
                {
                    redeemedIds = JsonConvert.DeserializeObject<List<string>>(rawIds);
                }

                // A leading empty entry in the stored list is dropped before the list is used.
                if (redeemedIds.Count > 0 && string.IsNullOrEmpty(redeemedIds[0]))
                {
                    redeemedIds.RemoveAt(0);
                }
            }

            if (redeemedIds.Contains(contentCode))
            {
                onComplete("This code has already been redeemed.", null);
            }
            else
            {
                MinoLio.SendPostRequest("/contentcode", null,
                    new MKRequestContentCode(contentCode), (result) =>
                {
                    if (result.IsError)
                    {
                        onComplete(result.error, null);
                    }
                    else
                    {
                        var content = JsonConvert.DeserializeObject<MKContentCode>(result.json);
                        if (content == null)
                        {
                            onComplete("Failed to parse response.", null);
                        }
                        else
                        {
                            // The caller is notified before the code is recorded and saved.
                            // Network errors and unparsable responses leave the code unrecorded,
                            // so it can be tried again.
                            onComplete(null, content);
                            redeemedIds.Add(contentCode);
                            MKUserData.SetString(REDEEMED_CODES_LIST_KEY,
                                JsonConvert.SerializeObject(redeemedIds));
                        }
                    }
                });
            }
        }
    }
}
