/*
 * Tracks server reachability by posting silently to a "connect" endpoint and exposes the result
 * through Connected and a change event. Init creates one hidden, persistent GameObject carrying
 * this component. That object polls at the configured interval, rechecks when the app resumes, and
 * forwards pause and resume to MinoLioTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa.Networking
{
    public class MKConnect : MonoBehaviour
    {
        public delegate void ConnectionStateChangeDelegate(bool connected);
        public static event ConnectionStateChangeDelegate onConnectedStateChanged;

        private static MKConnect instance = null;
        private static bool connected = false;
        private static bool firstValueSet = true;

        public static bool Connected {
            get { return connected; }
            // The first assignment always raises the event, even when it matches the initial
            // false, so listeners learn the first measured state. Later assignments raise it only
            // when the value changes.
            set
            {
                if(firstValueSet || connected != value)
                {
                    firstValueSet = false;
                    connected = value;
                    if(onConnectedStateChanged != null)
                    {
                        onConnectedStateChanged(connected);
                    }
                }
            }
        }

        internal static void Init()
        {
            // Repeated calls create no second object. Polling starts only when the configured
            // interval is positive.
            if (instance == null)
            {
                instance = new GameObject("MKConnect").AddComponent<MKConnect>();
                instance.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(instance.gameObject);

                if (MinoLioSettings.Instance != null && MinoLioSettings.Instance.ConnectionTestFrequency > 0)
                {
                    instance.StartCoroutine(instance.Poll(MinoLioSettings.Instance.ConnectionTestFrequency));
                }   
            }
        }

        IEnumerator Poll(int frequency)
        {
            while (true)
            {
                // The interval is in seconds of real time, so changes to the time scale do not
                // affect polling.
                yield return new WaitForSecondsRealtime((float)frequency);
                TriggerConnectionCheck();
            }
        }

        void OnApplicationPause(bool paused)
        {
            MinoLioTime.OnApplicationPaused(paused);

            if(!paused && MinoLioSettings.Instance != null && MinoLioSettings.Instance.ConnectionTestFrequency > 0)
            {
                TriggerConnectionCheck();
            }
        }

        void TriggerConnectionCheck()
        {
            MinoLio.SendSilentPost(ServerType.Default, "connect", null, new MKRequestBody(), (result) =>
            {
                // Any request error counts as disconnected. MinoLioTime is told the check has
                // finished in either case.
                Connected = !result.IsError;
                MinoLioTime.RefreshComplete();
            });
        }
    } 
}
