namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// Which parts of the masked text a value, cut or copy holds beside the entered characters.
	/// </summary>
	public enum MaskFormat
	{
		IncludePromptAndLiterals,
		IncludeLiterals,
		IncludePrompt,
		ExcludePromptAndLiterals
	}
}
