/*
 * Looks up treat prices by pack size. The price arrays run parallel to PackAmounts, so a pack's
 * position there picks the price from the treat's array.
 */
using UnityEngine;

[System.Serializable]
public struct PlayerDataTreats
{
    public int[] PackAmounts;
    public int[] CatnipPrices;
    public int[] CookiePrices;
    public int[] CupcakePrices;
    public int[] JellyMicePrices;

    int GetPackIndex(int pack)
    {
        int index = 0;
        // A linear search that returns the first match, so a duplicated pack size resolves to its
        // earliest position, or to -1 if the size is absent.
        foreach (int a in PackAmounts)
        {
            if (pack == a)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    public int GetTreatCostWithPack(TreatItem treat, int pack)
    {
        int packIndex = GetPackIndex(pack);
        if (packIndex < 0)
        {
            return 0;
        }

        // Example: PackAmounts {1, 5, 10} with pack 5 gives index 1, so "Cookie" returns
        // CookiePrices[1]. Any TreatId other than the four listed returns 0.
        switch (treat.TreatId)
        {
            case "Catnip":
                return CatnipPrices[packIndex];

            case "Cookie":
                return CookiePrices[packIndex];

            case "Cupcake":
                return CupcakePrices[packIndex];

            case "Jelly Mice":
                return JellyMicePrices[packIndex];
        }
        return 0;
    }
}
