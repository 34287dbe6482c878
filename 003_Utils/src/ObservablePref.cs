/*
 * Type and class declarations implementing a widget pattern for representing data
 * that can be observed with an event handler.
 * 
 * Mainly intended for model-view use and player prefs
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;
using UnityEngine.Events;

public abstract class ObservablePref<T> : Observable<T> {
    protected string key;

    protected abstract void LoadPref();
    protected abstract void SavePref();

    public ObservablePref() {
    }

    public ObservablePref(string key, T defaultValue = default(T)) {
        Initialize (key, defaultValue);
    }

    /// <summary>
    /// The default is set before LoadPref so a missing key keeps it. Saving hooks onValueChanged
    /// only after loading, so the initial load is not written back.
    /// </summary>
    public void Initialize(string key, T defaultValue = default(T)) {
        this.key = key;
        this.value = defaultValue;

        LoadPref ();
        this.onValueChanged += SavePref;
        // Any change to player prefs reloads this value. The listener is never removed, so calling
        // Initialize twice registers two listeners.
        MKPlayerPrefs.AddKeyChangeListener ((List<string> keys) => {
            LoadPref();
        });
    }

    public void Save() {
        SavePref ();
    }
}
