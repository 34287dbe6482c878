/*
 * Builds translated rich-text strings for level locks and currency prompts.
 */
using TorvaRa;
using UnityEngine;

namespace Utils
{
    public static class IconAndText
    {
        public static string UnlocksAtLevel(int? level, bool newLine = false)
        {
            // For example, level 5 gives the lock sprite, then a space or newline, then the
            // translated Level term and 5.
            return $"<sprite name=\"Lock\">{(newLine ? "\n" : " ")}{string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), level)}";
        }

        public static string SpendCurrency(bool useGems, int? count, bool titleCase = false)
        {
            // Plural only for a count above 1; a null count compares false and stays singular, so
            // 3 gems reads as Spend 3 gems? with translated terms.
            return string.Format(Translation.Get("Panels/Common/Term/Spend") + " {0} " + CurrencyText(useGems, count > 1, titleCase) + "?", count);
        }

        public static string CurrencyText(bool usesGems, bool moreThanOne = false, bool titleCase = false)
        {
            string currency;

            if(titleCase)
            {
                currency = usesGems ? "Gem" : "Coin";
            }
            else
            {
                currency = usesGems ? "gem" : "coin";
            }

            if (moreThanOne)
            {
                currency += "s";
            }

            // The key ends in gem, coin, Gem or Coin, with s appended when plural.
            return Translation.Get($"Panels/Common/Currency/{(currency)}");
        }
    }
}
