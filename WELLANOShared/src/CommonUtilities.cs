using System.Globalization;
using System.Text;

namespace WELLANO.Shared
{
	public class CommonUtilities
	{
		public static string HexToString(string hexString)
		{
			int currentCharacter = 0;
			int lengthOfString = 0;
			byte[] tempBArray;
			int test = 2;

			// The first two characters are skipped, so "0x414243" gives three bytes; an odd
			// remainder drops the last digit.
			tempBArray = new byte[(hexString.Length - test) / 2];

			lengthOfString = tempBArray.Length;
			currentCharacter = 0;

			for (; currentCharacter < lengthOfString; currentCharacter++)
			{
				// Each pair of hex digits becomes one byte, high nibble first; a non-hex character
				// throws FormatException.
				tempBArray[currentCharacter] = (byte)(
				  (int.Parse(hexString[test].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture) << 4)
				  | int.Parse(hexString[test + 1].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture));

				test = test + 2;
			}

			//return string representation
			return Encoding.Default.GetString(tempBArray);
		}
	}
}
