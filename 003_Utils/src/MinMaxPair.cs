/*
 * Serializable pair of min and max values; ValueNotRange sets both to one value, giving a fixed
 * amount.
 */
using UnityEngine;

[System.Serializable]
public struct MinMaxPair<T>
{
    public T min;
    public T max;

    public MinMaxPair(T min, T max)
    {
        this.min = min;
        this.max = max;
    }

    public static MinMaxPair<T> ValueNotRange(T value)
    {
        return new MinMaxPair<T>(value, value);
    }
}
