// Stand-in for the Facebook SDK's MiniJSON: the same JSON as Unity IAP's MiniJson stand-in.
using UnityEngine.Purchasing;

namespace Facebook.MiniJSON
{
	public static partial class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long,
		/// reals double; text that is not JSON gives null.</summary>
		public static object Deserialize(string json) => MiniJson.JsonDecode(json);

		public static string Serialize(object obj) => MiniJson.JsonEncode(obj);
	}
}
