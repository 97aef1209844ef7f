/*
 * Event data for a cursor move: handlers may set Cancel, and the public values read internal
 * fields.
 */
using System;

namespace SolmeTix.MaskedEdit
{
	public class CursorPositionChangingEventArgs : EventArgs
	{
		public bool Cancel { get; set; }

		public double NewValue { get { return this.CurrentValue; } }
		public double OldValue { get { return this.LastValue; } }

		internal double CurrentValue { get; set; }
		internal double LastValue { get; set; }
	}
}
