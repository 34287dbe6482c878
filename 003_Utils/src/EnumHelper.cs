using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Helper methods for Enums
/// </summary>
public static class EnumHelper<T> where T : struct, IConvertible
{
    /// <summary>
    /// Compares and hashes by integer value, so two names with the same value count as equal.
    /// </summary>
    private class EnumComparer<T0> : IEqualityComparer<T0> where T0 : struct, IConvertible
    {
        public bool Equals(T0 x, T0 y)
        {
            return x.ToInt32(null).Equals(
                y.ToInt32(null));
        }
        public int GetHashCode(T0 x)
        {
            return x.ToInt32(null);
        }
    }

    /// <summary>
    /// Kept in the order Enum.GetValues returns. The array is shared, so callers must not modify
    /// it.
    /// </summary>
    private static readonly T[] values = Enum.GetValues(typeof(T)).Cast<T>().ToArray();

    private static IEqualityComparer<T> comparer = null;

    private static Dictionary<T, int> lookup;

    public static T[] Values { get { return values; } }
    public static int Count { get { return values.Length; } }

    public static IEqualityComparer<T> Comparer
    {
        get
        {
            return comparer ??
                (comparer = new EnumComparer<T>());
        }
    }

    // the 'int' returned here is the index of the enum value defined.
    // if the enum doesn't define the same sequence of values as in
    // the declaration, then this value may not match the
    // 'value defined' in the enum
    public static int IndexOf(T value)
    {
        GenerateIndexLookup();

        return lookup[value];
    }

    private static void GenerateIndexLookup()
    {
        if (lookup != null)
        {
            return;
        }

        int count = Count;

        lookup = new Dictionary<T, int>(count, Comparer);

        for (int i = 0; i < count; ++i)
        {
            // An enum with two names for one value makes Add throw, because the comparer treats
            // both names as one key.
            lookup.Add(values[i], i);
        }
    }

    // returns the TTo value that lies as far from 'toFirst' as
    // 'value' lies from 'first'
    public static TTo ConvertTo<TTo>(T value, T first, TTo toFirst)
        where TTo : struct, IConvertible
    {
        int offset = IndexOf(value);
        int orig = IndexOf(first);
        int dest = EnumHelper<TTo>.IndexOf(toFirst);

        // Example: value at index 3, first at index 1 and toFirst at index 0 give the TTo value at
        // index 2. An index outside TTo's values throws.
        return EnumHelper<TTo>.Values[offset - orig + dest];
    }
}
