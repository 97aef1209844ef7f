namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// Why a typed character was refused.
	/// </summary>
	public enum MaskedTextResultHint
	{
		DigitExpected,
		LetterExpected,
		AlphanumericCharacterExpected,
		SignedDigitExpected,
		UnavailableEditPosition
	}
}
