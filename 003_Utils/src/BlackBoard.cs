using System.Collections.Generic;

using TorvaRa;

public class Blackboard<T>
{
    private Dictionary<string, T> data;
    private const string LOG_COLOUR = "yellow";

    //Debug/log functionality
    public bool debug;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="debug">Whether to debug/log</param>
    public Blackboard(bool debug = false)
    {
        this.debug = debug;
        data = new Dictionary<string, T>();
    }

    /// <summary>
    /// Add/Overwrite a value in the blackboard
    /// </summary>
    /// <param name="key">Access key</param>
    /// <param name="value">Value to write</param>
    public void WriteToBlackboard(string key, T value)
    {
        // Writing an existing key overwrites it; the two branches differ only in the logged
        // message.
        if (data.ContainsKey(key))
        {
            if (debug)
            {
                MKLog.Log(string.Format("Replacing value in blackboard {0}: {1}", key, value), LOG_COLOUR);
            }

            data[key] = value;
        }
        else
        {
            if (debug)
            {
                MKLog.Log(string.Format("Adding value to blackboard {0}: {1}", key, value), LOG_COLOUR);
            }

            data.Add(key, value);
        }
    }

    /// <summary>
    /// Attempt to read value from blackboard
    /// </summary>
    /// <param name="key">Access key</param>
    /// <param name="removeIfFound">Whether to remove the entry from blackboard</param>
    /// <returns>If found the value, else default</returns>
    public T TryReadFromBlackboard(string key, bool removeIfFound)
    {
        if (data.ContainsKey(key))
        {
            T item = data[key];
            if (debug)
            {
                MKLog.Log(string.Format("Reading key form blackboard {0}: {1}", key, item), LOG_COLOUR);
            }

            // With removeIfFound, the entry is consumed, so a second read of the same key returns
            // default.
            if (removeIfFound)
            {
                if (debug)
                {
                    MKLog.Log(string.Format("Removing key from blackboard after read '{0}'", key), LOG_COLOUR);
                }

                data.Remove(key);
            }

            return item;
        }
        else
        {
            if (debug)
            {
                MKLog.Log(string.Format("Unable to locate key in blackboard '{0}'", key), LOG_COLOUR);
            }
        }

        return default(T);
    }

    /// <summary>
    /// Remove entry by key
    /// </summary>
    /// <param name="key">Access key</param>
    public void RemoveFromBlackboard(string key)
    {
        if (data.ContainsKey(key))
        {
            data.Remove(key);
            if (debug)
            {
                MKLog.Log(string.Format("Removing key from blackboard {0}", key), LOG_COLOUR);
            }
        }
    }

    /// <summary>
    /// Check whether key is present in Blackboard
    /// </summary>
    /// <param name="key">Access key</param>
    /// <returns>true if present, else false</returns>
    public bool ContainsKey(string key)
    {
        return data.ContainsKey(key);
    }
}
