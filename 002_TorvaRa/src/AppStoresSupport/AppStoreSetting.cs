/*
 * Serializable settings holder for an app store: a test-mode flag, an app ID and an app key.
 */
using System;
using UnityEngine;

namespace AppStoresSupport {
    [Serializable]
    public class AppStoreSetting {
        public bool IsTestMode;
        public string AppID = string.Empty;
        public string AppKey = string.Empty;
    }
}
