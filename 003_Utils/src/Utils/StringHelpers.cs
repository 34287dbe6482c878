using System.Text;

namespace Utils
{
    /// <summary>
    /// Both checks look at the previous character, so "HTMLPage" with preserveAcronyms false stays
    /// unchanged.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// Add spaces to a string when it comes across a capital letter that follows a non-capital.
        /// If preserveAcronyms is true, a capital that follows a capital and precedes a non-capital also gets a space,
        /// e.g. the string "ThisIsAString" becomes "This Is A String" and "ABCDef" becomes "ABC Def".
        /// </summary>
        public static string AddSpacesToSentence(this string text, bool preserveAcronyms)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            // Capacity doubled as an upper bound: at most one space is added per character.
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                // A capital after a space never gets another space, so existing spacing is not
                // doubled.
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) && 
                         i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                        newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }
    }
}
