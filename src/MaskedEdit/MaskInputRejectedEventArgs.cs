/*
 * Event data giving the position where mask input was rejected and a hint explaining why.
 */
using System;

namespace SolmeTix.MaskedEdit
{
	public class MaskInputRejectedEventArgs : EventArgs
	{
		public MaskInputRejectedEventArgs(int position, MaskedTextResultHint rejectionHint)
		{
			this.Position = position;
			this.RejectionHint = rejectionHint;
		}

		public int Position { get; internal set; }
		public MaskedTextResultHint RejectionHint { get; internal set; }
	}
}
