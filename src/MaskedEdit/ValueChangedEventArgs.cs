/*
 * Event data carrying a changed value as an object, set at construction.
 */
using System;

namespace SolmeTix.MaskedEdit
{
	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(object value)
		{
			this.Value = value;
		}

		public object Value { get; internal set; }
	}
}
