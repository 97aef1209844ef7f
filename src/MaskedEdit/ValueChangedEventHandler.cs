/*
 * Handler signature for value changes: the sender plus the event args.
 */
namespace SolmeTix.MaskedEdit
{
	public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);
}
