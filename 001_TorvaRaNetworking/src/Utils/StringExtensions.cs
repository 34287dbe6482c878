/*
 * XORs each character with the key, cycling through the key; applying it twice with the same key
 * restores the text.
 */
namespace TorvaRa.Networking.Utils
{
	public static class StringExtensions
	{
		public static string XOR( this string str, string key )
		{
			var strArr = str.ToCharArray();
			// key must be non-empty whenever str is.
			var keyArr = key.ToCharArray();
			var newArr = new char[ str.Length ];

			int keyIndex = 0;
			for ( int i = 0; i < strArr.Length; i++ )
			{
				newArr[ i ] = (char) (strArr[ i ] ^ keyArr[ keyIndex ]);
				if ( ++keyIndex == key.Length ) keyIndex = 0;
			}

			return new string( newArr );
		}
	}
}
