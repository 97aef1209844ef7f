/*
 * Two values that choose when the clear button shows: never, or while editing.
 */
namespace SolmeTix.MaskedEdit
{
	public enum ClearButtonVisibilityMode
	{
		Never,
		WhileEditing
	}
}
