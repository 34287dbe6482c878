/*
 * Stores a DateTime as a file-time long so it serialises as a plain number. The conversions read
 * and write that number as UTC, while date reads it as local time.
 */
using System;

[Serializable]
public struct JsonDateTime
{
    public long value;
    [Newtonsoft.Json.JsonIgnore] public DateTime date { get { return DateTime.FromFileTime(value); } }

    public static implicit operator DateTime(JsonDateTime jdt)
    {
        return DateTime.FromFileTimeUtc(jdt.value);
    }

    public static implicit operator JsonDateTime(DateTime dt)
    {
        return new JsonDateTime { value = dt.ToFileTimeUtc() };
    }

}
