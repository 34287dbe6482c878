// Stand-in for I2 Localization's LocalizationManager: a term-to-text table, the few translations of the game's Resources/I2Languages.json.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static partial class LocalizationManager
	{
		/// <summary>Translations by term ("Category/Key"), read from the language source once.</summary>
		private static Dictionary<string, string> source;

		private static Dictionary<string, string> terms => source ??= Resources.Load<TextAsset>("I2Languages") is TextAsset asset
			? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();

		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			Translation = null;
			return Term != null && terms.TryGetValue(Term, out Translation);
		}

		/// <summary>The terms whose category (the part before the last '/') is the given one; all terms for null or empty.</summary>
		public static List<string> GetTermsList(string Category = null)
		{
			List<string> list = new List<string>();
			foreach (string term in terms.Keys)
			{
				int slash = term.LastIndexOf('/');
				if (string.IsNullOrEmpty(Category) || (slash >= 0 && term.Substring(0, slash) == Category))
				{
					list.Add(term);
				}
			}
			return list;
		}
	}
}
