/*
 * Converts a hex string into text, skipping its first two characters, with two hex digits per
 * byte. For example, a length of 6 gives 2 bytes, and an odd trailing digit is ignored.
 */
using System.Globalization;
using System.Text;

namespace WELLANO.Shared
{
	public class CommonUtilities
	{
		public static string HexToString(string hexString)
		{
			int digit = 2;

			byte[] bytes = new byte[(hexString.Length - digit) / 2];

			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)(
				  (int.Parse(hexString[digit].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture) << 4)
				  | int.Parse(hexString[digit + 1].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture));

				digit = digit + 2;
			}

			//return string representation
			return Encoding.Default.GetString(bytes);
		}
	}
}
