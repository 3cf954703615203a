using System;
using System.Linq;

namespace RALROVO.Core.StringHelper
{
	public static class Conversions
	{
		#region Hex convert


		/// <summary>
		/// Gets an uppercase char from a hex digit
		/// </summary>
		/// <param name="ch">hexascii digit in uppercase</param>
		/// <returns>Hex value</returns>
		private static byte GetValueFromHexUpperChar(char ch)
		{
			// Expects uppercase input; a '0'-'9' digit maps to 0-9, and 'A'-'F' map to 10-15 once
			// the 7 characters between '9' and 'A' are skipped.
			if (ch < '0')
				throw new ArgumentException("invalid char");
			ch -= '0';
			if (ch > 9)
				ch -= (char)7;
			// char is unsigned, so ch < 0 is never true; characters between '9' and 'A' wrap
			// around to large values and are rejected by the > 15 test.
			if (ch < 0 || ch > 15)
				throw new ArgumentException("invalid char");
			return (byte)ch;
		}



		/// <summary>
		/// Convert hexdigit string to byte array
		/// </summary>
		/// <param name="hexString">Hexadecimal string containing the bytes</param>
		/// <returns>byte array result</returns>
		public static byte[] GetBytesFromHexString(String hexString)
		{
			if (hexString == null)
				throw new ArgumentNullException("hexString");
			if ((hexString.Length % 2) == 1)
				throw new ArgumentException("hexString must have an even number of chars");
			// Lowercase digits are accepted because the string is uppercased first. For example,
			// "0aFf" becomes {0x0A, 0xFF}, and an empty string gives an empty array.
			hexString = hexString.ToUpper();
			var result = new byte[hexString.Length / 2];
			for (var index = 0; index < hexString.Length; index += 2)
				result[index / 2] = (byte)((GetValueFromHexUpperChar(hexString[index]) << 4) + GetValueFromHexUpperChar(hexString[index + 1]));
			return result;
		}

		#endregion

	}
}
