using System;
using System.Linq;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Checks player-given names against the word list in the text asset "ProfanityFilter", one word a line.
	/// </summary>
	public static class ProfanityFilter
	{
		private static string[] words;

		/// <summary>
		/// True when the text holds none of the listed words, case ignored.
		/// </summary>
		public static bool Check(string text)
		{
			if (words == null)
			{
				TextAsset list = Resources.Load<TextAsset>("ProfanityFilter");
				words = list == null ? new string[0] : list.text.Split('\n').Select(w => w.Trim()).Where(w => w.Length > 0).ToArray();
			}
			return !words.Any(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}
}
