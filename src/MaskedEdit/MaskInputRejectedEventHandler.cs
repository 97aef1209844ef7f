/*
 * Handler signature for rejected mask input: the sender plus the event args.
 */
namespace SolmeTix.MaskedEdit
{
	public delegate void MaskInputRejectedEventHandler(object sender, MaskInputRejectedEventArgs e);
}
