using System;
using System.Linq;
using System.Text;

namespace SolmeTix.MaskedEdit.Helpers
{
	/// <summary>
	/// Reduces pasted phone numbers to the digits that fit the mask.
	/// </summary>
	internal static class PhonePasteHelper
	{
		/// <summary>
		/// The digits of the literals before the first edit position, such as "1" for "+1 (000) 000-0000".
		/// </summary>
		public static string GetMaskPrefixDigits(Func<int, string> maskData, Func<int, bool> isLiteral, int count)
		{
			var digits = new StringBuilder();
			for (int i = 0; i < count && isLiteral(i); i++)
			{
				digits.Append(maskData(i).Where(char.IsDigit).ToArray());
			}

			return digits.ToString();
		}

		/// <summary>
		/// Keeps the digits of the text and drops the mask's prefix digits when the text starts with them.
		/// </summary>
		public static string ProcessPhoneDigits(string text, string maskPrefixDigits)
		{
			string digits = new string(text.Where(char.IsDigit).ToArray());
			if (maskPrefixDigits.Length > 0 && digits.Length > maskPrefixDigits.Length && digits.StartsWith(maskPrefixDigits, StringComparison.Ordinal))
			{
				digits = digits.Substring(maskPrefixDigits.Length);
			}

			return digits;
		}
	}
}
