/*
 * Lazily creates and caches one observable pref per key, stored under keyPrefix plus the caller's
 * key and initialised with the shared default. The constraint requires a parameterless constructor
 * because Initialize supplies the key and default afterwards.
 */
using System.Collections.Generic;
using TorvaRa;

/// <summary>
/// Stores ObservablePref's using Dictionary interface 
/// </summary>
public class ObservablePrefDictionary<TObservable, TValue>
    where TObservable : ObservablePref<TValue>, new()
{
    protected Dictionary<string, TObservable> values;
    protected string keyPrefix;
    protected TValue defaultValue;

    public ObservablePrefDictionary(string keyPrefix, TValue defaultValue=default(TValue))
    {
        values = new Dictionary<string, TObservable>();
        this.keyPrefix = keyPrefix;
        this.defaultValue = defaultValue;
    }

    public TObservable this[string key]
    {
        get
        {
            // For example, prefix Score_ with key Level1 gives Score_Level1; later lookups of
            // Level1 return the same cached instance.
            string k = keyPrefix + key;
            TObservable value;
            if (values.TryGetValue(k, out value))
            {
                return value;
            }
            value = new TObservable();
            value.Initialize(k, defaultValue);
            values.Add(k, value);
            return value;
        }
    }
}
