using System.Collections.Generic;
using UnityEngine;
#if !UNITY_WEBGL
using Newtonsoft.Json;
#endif

namespace TorvaRa.Networking.UserIdentification {
  public static class MKUserID {

    #region Delegates

    public delegate void UserDelegate(MKUser user);
    public delegate void IdentifierListDelegate(List<MKIdentifier> identifiers);

    delegate void SingleUserDelegate(bool success, MKUser user);
    delegate void MultiUserDelegate(bool success, List<MKUser> users);

    #endregion

    #region Constants

    const string GENERIC_ID_PREFS_KEY = "MinoLio_UserID";

    #endregion

    #region Events

    public static event UserDelegate onUserSet;

    #endregion

    #region Backing Variables

    static bool initialized;
    static bool initializing = false;

    static SuccessFailDelegate onInitComplete;

    static readonly MKIdentifier deviceIdentifier = new MKIdentifier {
      type = UserDataSyncServiceIdType.DevicePlatform,
      id = SystemInfo.deviceUniqueIdentifier
    };

    #endregion

    #region Initialization

    public enum InitMode {
      RecoverOnly,
      RecoverOrCreateNew
    }

    static InitMode initMode;

    public static void Initialize(InitMode initMode, SuccessFailDelegate onInitComplete) {
      if (initializing) {
        if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
          Debug.LogError("[MKUserID] Initialization in progress, wait for complete callback before calling Initialize again.");
        }
        return;
      }

      if (!initialized) {
        // set callback for connection so that we can hook into it
        MKConnect.onConnectedStateChanged += delegate (bool connected) {
          if (connected) {
            if (CurrentUser == null && !initializing) {
              TryGetUser();
            }
          }
        };
      }

      MKUserID.initMode = initMode;
      initializing = true;
      initialized = false;
      MKUserID.onInitComplete = onInitComplete;

      TryGetUser();
    }

    static void TryGetUser() {
      string localInstanceId = KeyChain.GetKeyChainValue(GENERIC_ID_PREFS_KEY, string.Empty);
      if (string.IsNullOrEmpty(localInstanceId)) {
        localInstanceId = PlayerPrefs.GetString(GENERIC_ID_PREFS_KEY, string.Empty);
      }

      if (!string.IsNullOrEmpty(localInstanceId)) {
        if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
          Debug.Log("[MKUser] Attempting to get user from existing ID.");
        }
        MKRequestUser request = new MKRequestUser {
          action = UserDataSyncServiceAction.Get,
          identifier = new MKIdentifier {
            type = UserDataSyncServiceIdType.UserIdentifier,
            id = localInstanceId
          }
        };
        SendRequest(request, ExistingUserCallback);
      } else {
        ExistingUserCallback(true, null);
      }
    }

    static void ExistingUserCallback(bool success, MKUser user) {
      if (!success) {
        FinalizeInitialization(null);
        return;
      }

      if (user != null) {
        FinalizeInitialization(user);
      } else {
        // going with the assumption based in that case that the prefs instance id was bad
        // try by the device id
        if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
          Debug.Log("[MKUser] Attempting to recover by device ID: " + SystemInfo.deviceUniqueIdentifier);
        }
        MKRequestUser request = new MKRequestUser {
          action = UserDataSyncServiceAction.Get,
          identifier = new MKIdentifier {
            type = UserDataSyncServiceIdType.DevicePlatform,
            id = SystemInfo.deviceUniqueIdentifier
          }
        };
        SendRequest(request, DeviceUserCallback);
      }
    }

    static void DeviceUserCallback(bool success, MKUser user) {
      if (!success) {
        FinalizeInitialization(null);
        return;
      }

      if (user != null || initMode == InitMode.RecoverOnly) {
        FinalizeInitialization(user);
      } else {
        if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
          Debug.Log("[MKUser] No user for device ID, creating new user.");
        }
        MKRequestUser request = new MKRequestUser {
          action = UserDataSyncServiceAction.PostOnly,
          identifier = DeviceIdentifier
        };
        SendRequest(request, NewUserCallback);
      }
    }

    static void NewUserCallback(bool success, MKUser user) {
      if (!success) {
        FinalizeInitialization(null);
      } else if (user != null) {
        FinalizeInitialization(user);
      } else {
        if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
          Debug.LogError("[MKUser] Something's gone very wrong, unable to obtain user data or create new user.");
        }
        FinalizeInitialization(null);
      }
    }

    static void FinalizeInitialization(MKUser user) {
      SetUser(user);
      initializing = false;
      initialized = true;

      if (onInitComplete != null) {
        onInitComplete(CurrentUser != null);
        onInitComplete = null;
      }
    }

    #endregion

    #region Account Connections

    public static void AuthenticatedWithThirdParty(UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete) {
      if (platform == UserDataSyncServiceIdType.UserIdentifier || platform == UserDataSyncServiceIdType.DevicePlatform) {
        if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
          Debug.LogError("[MKUser] AuthenticatedWithThirdParty will not process User or Device platform values.");
        }
        if (onComplete != null) {
          onComplete.Invoke(false);
        }
        return;
      }

      if (string.IsNullOrEmpty(id)) {
        if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
          Debug.LogError("[MKUser] Cannot authenticate with null or blank ID value.");
        }
        if (onComplete != null) {
          onComplete.Invoke(false);
        }
        return;
      }

      if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
        Debug.LogFormat("[MKUser] AuthenticationCallback: Requesting existing user for platform - {0}   with ID: {1}", platform.ToString(), id);
      }

      // request data for user linked to that ID and platform
      MKRequestUser request = new MKRequestUser {
        action = UserDataSyncServiceAction.Get,
        identifier = new MKIdentifier {
          type = platform,
          id = id
        }
      };

      SendRequest(request, delegate (bool requestSuccess, MKUser conflictingUser) {
        if (!requestSuccess) {
          if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
            Debug.LogError("[MKUser] Failed to associated id on server, try again later.");
          }
          if (onComplete != null) {
            onComplete.Invoke(false);
          }
        } else if (conflictingUser != null && (CurrentUser == null || conflictingUser.userId != CurrentUser.userId)) {
          if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
            Debug.Log("[MKUser] AuthenticationCallback: Conflicting user found for this ID platform pair, reassigning device ID to existing user.");
          }

          // overwrite old device id in that case
          MKRequestUser relinkRequest = new MKRequestUser {
            action = UserDataSyncServiceAction.PostNew,
            identifier = conflictingUser.CreateIdentifier(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier)
          };

          SendRequest(relinkRequest, delegate (bool assignSuccess) {
            if (assignSuccess && MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
              Debug.Log("[MKUser] Assignment complete.");
            } else if (!assignSuccess && MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
              Debug.LogError("[MKUser] Failed to assign to new user.");
            }

            // set user data 
            SetUser(conflictingUser);
            if (onComplete != null) {
              onComplete.Invoke(true);
            }
          });
        } else if (conflictingUser != null && conflictingUser.userId == CurrentUser.userId) {
          if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
            Debug.Log("[MKUser] AuthenticationCallback: Platform ID already associated with local user.");
          }
          if (onComplete != null) {
            onComplete.Invoke(true);
          }
        } else if (CurrentUser == null) {
          if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
            Debug.LogError("[MKUser] No current user to assign the id to.");
          }
          if (onComplete != null) {
            onComplete.Invoke(false);
          }
        } else {
          if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
            Debug.Log("[MKUser] AuthenticationCallback: all good, assigning new id value to current user and triggering sync");
          }
          AssignID(CurrentUser, platform, id, delegate (bool assignSuccess) {
            if (onComplete != null) {
              onComplete.Invoke(assignSuccess);
            }
          });
        }
      });
    }

    public static void DisconnectThirdParty(UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete) {
      if (CurrentUser != null) {
        MKRequestUser request = new MKRequestUser {
          action = UserDataSyncServiceAction.Remove,
          identifier = CurrentUser.CreateIdentifier(platform, id)
        };
        SendRequest(request, onComplete);
      } else {
        onComplete(false);
      }
    }

    public static void ConnectFacebook(string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete) {
      ProcessFacebookRequest(false, facebookUserId, facebookAccessToken, onComplete);
    }

    public static void DisconnectFacebook(string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete) {
      ProcessFacebookRequest(true, facebookUserId, facebookAccessToken, onComplete);
    }

    static void ProcessFacebookRequest(bool disconnect, string facebookUserId, string facebookAccessToken, SuccessFailDelegate onComplete) {
      if (CurrentUser != null) {
        if (string.IsNullOrEmpty(facebookUserId) || string.IsNullOrEmpty(facebookAccessToken)) {
          if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
            Debug.LogError("[MKUser] Must provide non-null id and access token values.");
          }
          if (onComplete != null) {
            onComplete(false);
          }
          return;
        }

        MKRequestFacebookLink request = new MKRequestFacebookLink {
          disconnect = disconnect,
          facebookUserId = facebookUserId,
          facebookAccessToken = facebookAccessToken
        };

        SendRequest(request, delegate(bool requestSuccess, MKUser conflictingUser) {
          if (!requestSuccess) {
            if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
              Debug.LogError("[MKUser] Failed facebook id request on server.");
            }
            onComplete(false);
          } else if (conflictingUser == null) {
            if (!disconnect && MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
              Debug.LogError("[MKUser] Connect request returned with no user, this shouldn't happen.");
            }
            onComplete(disconnect);
          } else if (conflictingUser.userId != CurrentUser.userId) {
            if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
              Debug.Log("[MKUser] Existing user ID connected to that facebook account, re-assigning device to pre-existing user.");
            }

            // if a connect, overwrite old device id in that case
            // if a disconnect, overwrite with new device id
            MKRequestUser relinkRequest = new MKRequestUser {
              action = UserDataSyncServiceAction.PostNew,
              identifier = conflictingUser.CreateIdentifier(UserDataSyncServiceIdType.DevicePlatform, SystemInfo.deviceUniqueIdentifier)
            };

            SendRequest(relinkRequest, delegate (bool assignSuccess) {
              if (assignSuccess && MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
                Debug.Log("[MKUser] Assignment complete.");
              } else if (!assignSuccess && MinoLioLogSettings.Instance.UserID > LoggingMode.Off) {
                Debug.LogError("[MKUser] Failed to re-assign device to new user.");
              }

              // set user data 
              SetUser(conflictingUser);
              onComplete(true);
            });
          } else {
            if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
              Debug.Log("[MKUser] Facebook ID already associated with local user.");
            }
            onComplete(true);
          }
        });
      } else {
        onComplete(false);
      }
    }

    static void AssignID(MKUser user, UserDataSyncServiceIdType platform, string id, SuccessFailDelegate onComplete) {
      if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose) {
        Debug.LogFormat("[MKUser] Assigning {0} ID to user {1}.", platform.ToString(), user.name);
      }

      MKRequestUser request = new MKRequestUser {
        action = UserDataSyncServiceAction.Set,
        identifier = user.CreateIdentifier(platform, id)
      };

      SendRequest(request, delegate (bool success) {
        if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose && success) {
          Debug.Log("[MKUser] Assignment sucessful.");
        } else if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off && !success) {
          Debug.LogErrorFormat("[MKUser] Assignment of identifier ({0} - {1}) failed.", platform, id);
        }

        if (onComplete != null) {
          onComplete(success);
        }
      });
    }

    #endregion

    #region Utility

    public static MKIdentifier DeviceIdentifier {
      get { return deviceIdentifier; }
    }

    public static MKUser CurrentUser { get; private set; }

    public static MKIdentifier CurrentUserIdentifier { get; private set; }

    static void SetUser(MKUser newData) {
      CurrentUser = newData;
      if (CurrentUser != null) {
        KeyChain.SetKeyChainValue(GENERIC_ID_PREFS_KEY, CurrentUser.userId);
        PlayerPrefs.SetString(GENERIC_ID_PREFS_KEY, CurrentUser.userId);

        CurrentUserIdentifier = new MKIdentifier() {
          type = UserDataSyncServiceIdType.UserIdentifier,
          id = CurrentUser.userId,
          userId = CurrentUser.userId
        };
      } else {
        CurrentUserIdentifier = null;
      }

      if (onUserSet != null) {
        onUserSet(CurrentUser);
      }
    }

    public static void SaveUserChanges() {
      MKRequestUser request = new MKRequestUser {
        action = UserDataSyncServiceAction.Sync,
        user = CurrentUser
      };

      SendRequest(request, delegate (bool success) {
        if (MinoLioLogSettings.Instance.UserID == LoggingMode.Verbose && success) {
          Debug.LogFormat("[MKUser] User sync sucessfull.");
        } else if (MinoLioLogSettings.Instance.UserID > LoggingMode.Off && !success) {
          Debug.LogErrorFormat("[MKUser] User sync failed.");
        }
      });
    }

    public static void GetUserIdForIdentifiers(MKIdentifier identifiers) {

    }

    public static void LinkIdentifiers(List<MKIdentifier> identifiers, IdentifierListDelegate callback) {
      if (callback == null) {
        return;
      }
      MinoLio.SendPostRequest("users", null, new MKRequestUserIdLink(identifiers), delegate (MinoLio.Response response) {
        if (response.IsError) {
          callback(null);
        } else {
#if UNITY_WEBGL
          List<MKIdentifier> newIds = null;
#else
          List<MKIdentifier> newIds = JsonConvert.DeserializeObject<List<MKIdentifier>>(response.json);
#endif
          callback(newIds);
        }
      });
    }

    #endregion

    #region Server Comms

    static void SendRequest(MKRequestUser postData, SuccessFailDelegate callback) {
      MinoLio.SendPostRequest("users", null, postData, delegate (MinoLio.Response response) {
        if (callback != null) {
          if (response.IsError) {
            callback(false);
          } else {
#if UNITY_WEBGL
            callback(true);
#else
            callback(JsonConvert.DeserializeObject<bool>(response.json));
#endif
          }
        }
      });
    }

    // Sends the http request to the server with standard inputs
    static void SendRequest(MKRequestBody postData, SingleUserDelegate callback) {
      MinoLio.SendPostRequest("users", null, postData, delegate (MinoLio.Response response) {
        if (callback != null) {
          if (response.IsError) {
            callback(false, null);
          } else {
            // don't overwrite our current data yet, give chance to prompt with conflicting local data
            if (string.IsNullOrEmpty(response.json)) {
              callback(true, null);
            } else {
#if UNITY_WEBGL
              MKUser newData = null;
#else
              MKUser newData = JsonConvert.DeserializeObject<MKUser>(response.json);
#endif
              if (newData != null && string.IsNullOrEmpty(newData.userId)) {
                newData = null;
              }
              callback(true, newData);
            }
          }
        }
      });
    }

    #endregion


  }
}
