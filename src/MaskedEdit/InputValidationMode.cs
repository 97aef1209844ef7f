namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// When the text is validated: on each key press or when focus leaves.
	/// </summary>
	public enum InputValidationMode
	{
		LostFocus,
		KeyPress
	}
}
