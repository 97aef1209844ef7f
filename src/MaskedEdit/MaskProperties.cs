namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// One position of the mask. A literal holds its text in MaskData; an edit position holds the
	/// prompt character or the character entered, and the mask character or character class it
	/// accepts in RegularExpression.
	/// </summary>
	internal class MaskProperties
	{
		public bool? IsLiteral { get; set; }

		public string MaskData { get; set; } = string.Empty;

		public string? RegularExpression { get; set; }

		public bool IsDigit { get; set; }

		public bool IsAlphabet { get; set; }

		public bool IsAlphaNumeric { get; set; }

		public bool IsDigitWithSign { get; set; }
	}
}
