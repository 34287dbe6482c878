/// <summary>
/// Copies each public property that typeof(T) reports from one ICopyable&lt;T&gt; object to another
/// by reflection.
/// </summary>
public static class CopyableExtensions
{
    public static void CopyFrom<T>(this ICopyable<T> to, ICopyable<T> from)
    {
        foreach (var prop in typeof(T).GetProperties())
        {
            prop.SetValue(to, prop.GetValue(from, null), null);
        }
    }
}
