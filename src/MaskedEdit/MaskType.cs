namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// Standard masks use the mask characters 0 9 # L ? A a &amp; C; regex masks use character classes.
	/// </summary>
	public enum MaskType
	{
		Standard,
		Regex
	}
}
