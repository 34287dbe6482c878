/*
 * Sends, fetches and removes gifts through the "gift" endpoint, and mirrors the received gifts in
 * PlayerPrefs. That cached copy is returned when there is no current user or a fetch fails. A
 * removal is first recorded locally in a list of pending ids and dropped from the cached gifts at
 * once; the server's reply then clears the ids it confirmed. GetGifts filters still-pending ids
 * out of fresh server results, so a locally removed gift stays hidden until the server has
 * processed it. The two PlayerPrefs keys are the state shared by these paths.
 */
using UnityEngine;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking
{
    public static class MKGifts
    {
        public delegate void GiftsDelegate(MKGiftCollection gifts);

        // Prefs key for offline gift caching
        private const string CACHED_GIFTS_KEY = "MinoLio_Gifts_Cache";
        /// <summary>
        /// Holds a JSON list of gift ids that were removed locally but not yet confirmed by the
        /// server.
        /// </summary>
        private const string CACHED_REMOVAL_KEY = "MinoLio_Gifts_Removal";

        public static void SendGift(MKRequestSendGifts.Gift gift, SuccessFailDelegate onComplete = null)
        {
            // Wraps the single gift in a one-element array so that validation and posting are
            // shared.
            SendGifts(new MKRequestSendGifts.Gift[] { gift }, onComplete);
        }

        public static void SendGifts(MKRequestSendGifts.Gift[] gifts, SuccessFailDelegate onComplete = null)
        {
            // A null or empty batch fails at once, without a network call.
            if (gifts == null || gifts.Length == 0)
            {
                if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Must specify one or more gifts.");
                }
                if (onComplete != null) onComplete(false);
                return;
            }

            // Validate our gifts
            for (int i = 0; i < gifts.Length; i++)
            {
                // Validation is all-or-nothing: one gift with empty json or no target rejects the
                // whole batch, and nothing is sent.
                if (string.IsNullOrEmpty(gifts[i].json))
                {
                    if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                    {
                        Debug.LogError("[MKGifts] Cannot post gifts with null or empty json strings.");
                    }
                    
                    if(onComplete != null)                    
                        onComplete(false);
                    
                    return;
                }
                if (gifts[i].targetUser == null)
                {
                    if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                    {
                        Debug.LogError("[MKGifts] Gift targetUser cannot be null.");
                    }

                    if(onComplete != null) 
                        onComplete(false);
                    
                    return;
                }
            }

            MKRequestSendGifts rb = new MKRequestSendGifts() { gifts = gifts };
            MinoLio.SendPostRequest("gift", null, rb, (result) =>
            {
                if (result.IsError && MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Post Failed: " + result.error);
                }

                if (onComplete != null)
                {
                    // Success reflects only whether the request errored; the response body is not
                    // read.
                    onComplete(!result.IsError);
                }
            });
        }

        public static void GetGifts(bool deleteOnGet, GiftsDelegate onComplete)
        {
            // With no current user, no request is made and onComplete is called here, before the
            // null check below, so the callback has to be supplied even on this path.
            if (MKUserID.CurrentUser == null)
            {
                if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Unable to request gifts when MKUserID.CurrentUser is null, using cached response if present.");
                }

                onComplete(GetCachedGifts());
                return;
            }

            if (onComplete == null)
            {
                if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Must specify a gift delegate callback.");
                }
                return;
            }

            MKRequestGetGifts rb = new MKRequestGetGifts { removeReceivedOnGet = deleteOnGet };
            MinoLio.SendPostRequest("gift", null, rb, result =>
            {
                if (result.IsError)
                {
                    if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                    {
                        Debug.LogError("[MKGifts] Error: " + result.error);
                    }
                    // On failure, the last cached collection is returned, or one with empty lists
                    // if nothing is cached.
                    onComplete(GetCachedGifts());
                }
                else
                {
                    // Used as is when the server returns an empty body; in that case the cache is
                    // left unchanged.
                    MKGiftCollection gifts = new MKGiftCollection
                    {
                        received = new List<MKGift>(),
                        sent = new List<MKGift>()
                    };

                    if (!string.IsNullOrEmpty(result.json))
                    {
                        gifts = JsonConvert.DeserializeObject<MKGiftCollection>(result.json);

                        // Remove any pending removals from the result (we do this only for receipt, so that we aren't fiddling with personal gifts)
                        foreach (int rid in GetCachedRemovalIds())
                        {
                            // Walks backwards so that RemoveAt does not shift entries not yet
                            // visited; for example, pending id 7 against received ids [7, 3, 7]
                            // removes both 7s and leaves [3].
                            for (int i = gifts.received.Count - 1; i >= 0; i--)
                            {
                                if (gifts.received[i].id == rid)
                                {
                                    gifts.received.RemoveAt(i);
                                }
                            }
                        }

                        // Clear caches because we have gotten and deleted from our server cache
                        if (deleteOnGet)
                        {
                            PlayerPrefs.DeleteKey(CACHED_REMOVAL_KEY);
                        }

                        // Cache our new state
                        PlayerPrefs.SetString(CACHED_GIFTS_KEY, JsonConvert.SerializeObject(gifts));
                        PlayerPrefs.Save();
                    }

                    onComplete(gifts);
                }
            });
        }

        public static void RemoveGift(int id, SuccessFailDelegate onComplete = null)
        {
            RemoveGifts(new int[] { id }, onComplete);
        }

        public static void RemoveGifts(int[] ids, SuccessFailDelegate onComplete = null)
        {
            if (ids == null || ids.Length == 0)
            {
                if (MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Must specify one or more id values.");
                }
                if (onComplete != null) onComplete(false);
                return;
            }

            // Store this id in the cache for removal immediately
            AddIdToRemoveCache(ids);

            // The local cache was already updated above, so these gifts stay out of cached results
            // even if this request fails.
            MKRequestRemoveGifts rb = new MKRequestRemoveGifts { giftIds = new List<int>(ids) };
            MinoLio.SendPostRequest("gift", null, rb, result =>
            {
                if (result.IsError && MinoLioLogSettings.Instance.Gifts != LoggingMode.None)
                {
                    Debug.LogError("[MKGifts] Delete Failed: " + result.error);
                }

                // The body is read whether or not the request errored; only ids the server lists
                // leave the pending set, so unconfirmed ids keep filtering later fetches.
                if (!string.IsNullOrEmpty(result.json))
                {
                    // We were returned all the ids that were successfully removed on the server
                    var removeIds = JsonConvert.DeserializeObject<int[]>(result.json);
                    RemoveIdsFromRemovalCache(removeIds);
                }

                if (onComplete != null) onComplete(!result.IsError);
            });
        }

        #region Gift Caching
        /// <summary>
        /// Adds each id to the pending list without duplicates and strips matching gifts from the
        /// cached received list, saving only if something changed. For example, with pending [4],
        /// cached received ids [9, 12] and ids [9], the result is pending [4, 9] and received [12].
        /// </summary>
        private static void AddIdToRemoveCache(int[] ids)
        {
            if (ids == null || ids.Length == 0) return;

            var removedIds = GetCachedRemovalIds();
            var receivedGifts = GetCachedGifts();

            bool changed = false;

            foreach (var id in ids)
            {
                // Check our set of pending removals
                if (!removedIds.Contains(id))
                {
                    removedIds.Add(id);
                    changed = true;
                }

                // Also remove any gifts in our local cache that match this id
                for (int i = receivedGifts.received.Count - 1; i >= 0; i--)
                {
                    var gift = receivedGifts.received[i];
                    if (gift.id == id)
                    {
                        receivedGifts.received.RemoveAt(i);
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                PlayerPrefs.SetString(CACHED_GIFTS_KEY, JsonConvert.SerializeObject(receivedGifts));
                PlayerPrefs.SetString(CACHED_REMOVAL_KEY, JsonConvert.SerializeObject(removedIds));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence, which is enough because AddIdToRemoveCache
        /// never stores duplicates; ids not in the list are ignored.
        /// </summary>
        private static void RemoveIdsFromRemovalCache(int[] ids)
        {
            if (ids == null || ids.Length == 0) return;

            var removedIds = GetCachedRemovalIds();

            bool changed = false;
            foreach (var id in ids)
            {
                if (removedIds.Contains(id))
                {
                    removedIds.Remove(id);
                    changed = true;
                }
            }

            if (changed)
            {
                PlayerPrefs.SetString(CACHED_REMOVAL_KEY, JsonConvert.SerializeObject(removedIds));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Returns an empty list when nothing is stored.
        /// </summary>
        private static List<int> GetCachedRemovalIds()
        {
            var removedIds = new List<int>();
            var rString = PlayerPrefs.GetString(CACHED_REMOVAL_KEY, string.Empty);
            if (!string.IsNullOrEmpty(rString))
            {
                removedIds = JsonConvert.DeserializeObject<List<int>>(rString);
            }
            return removedIds;
        }

        /// <summary>
        /// Starts from empty lists, so callers get non-null received and sent lists when no cache
        /// exists.
        /// </summary>
        private static MKGiftCollection GetCachedGifts()
        {
            var gifts = new MKGiftCollection
            {
                received = new List<MKGift>(),
                sent = new List<MKGift>()
            };

            var cacheString = PlayerPrefs.GetString(CACHED_GIFTS_KEY, string.Empty);
            if (!string.IsNullOrEmpty(cacheString))
            {
                gifts = JsonConvert.DeserializeObject<MKGiftCollection>(cacheString);
            }

            return gifts;
        }
        #endregion
    }
}
