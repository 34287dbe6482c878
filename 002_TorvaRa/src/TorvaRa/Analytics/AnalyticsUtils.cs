/*
 * Turns any dictionary into JSON text with Newtonsoft.Json's default settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorvaRa
{
	public static class AnalyticsUtils
	{
		public static string DictionaryToJsonString<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
		{
			return JsonConvert.SerializeObject(dictionary);
		}
	}
}
