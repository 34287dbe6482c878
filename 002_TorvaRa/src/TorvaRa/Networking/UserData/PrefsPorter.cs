using System;
using UnityEngine;

namespace TorvaRa.Networking.UserData
{
    /// <summary>
    ///     Because MKUserData does not automagically importPreferences, this helper class provides a means for the project to
    ///     trigger importing specific PlayerPrefs keys into MKUserData.
    /// </summary>
    public static class PrefsPorter
    {
        public static void RecoverPreferenceKey(string key, Type type)
        {
            // Bools are kept as ints through SetBool, so both use the Int path; any other type is
            // stored as a string.
            if (type == typeof(bool) || type == typeof(int))
                RecoverPreferenceKey(key, MKUserData.ValueTypes.Int);
            else if (type == typeof(float))
                RecoverPreferenceKey(key, MKUserData.ValueTypes.Float);
            else
                RecoverPreferenceKey(key, MKUserData.ValueTypes.String);
        }

        public static void RecoverPreferenceKey(string key, MKUserData.ValueTypes type)
        {
            // Missing keys are skipped so that no default value gets tracked and sent to the
            // server.
            if (!PlayerPrefs.HasKey(key)) return;

            switch (type)
            {
                // Goes through MKUserData so the key is tracked and queued; with the same value
                // and already tracked nothing happens.
                case MKUserData.ValueTypes.Int: MKUserData.SetInt(key, PlayerPrefs.GetInt(key)); break;
                case MKUserData.ValueTypes.Float: MKUserData.SetFloat(key, PlayerPrefs.GetFloat(key)); break;
                case MKUserData.ValueTypes.String: MKUserData.SetString(key, PlayerPrefs.GetString(key)); break;
            }
        }
    }
}
