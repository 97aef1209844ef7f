// Stands in for android.text of the Android API (Mono.Android, not served here): input types,
// the editable buffer with its watchers, input filters and key listeners. Only the members that
// src/ calls, with plain working behaviour.
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		ClassDatetime = 4,
		TextVariationEmailAddress = 0x20,
		TextVariationPassword = 0x80,
		NumberFlagDecimal = 0x2000,
		TextFlagMultiLine = 0x20000
	}

	/// <summary>Text that can be changed in place; each change goes through the view's watchers.</summary>
	public interface IEditable
	{
		int Length();

		IEditable Replace(int start, int end, string text);

		IEditable Insert(int where, string text);

		IEditable Delete(int start, int end);

		IEditable Append(string text);

		void Clear();
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
		{
			Text = text;
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public string? Text { get; }

		public int Start { get; }

		public int BeforeCount { get; }

		public int AfterCount { get; }
	}

	public interface IInputFilter
	{
		/// <summary>Returns what replaces dest[dstart, dend), or null to take source as it is.</summary>
		string? Filter(string source, int start, int end, string dest, int dstart, int dend);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		private readonly int _max;

		public InputFilterLengthFilter(int max)
		{
			_max = max;
		}

		public string? Filter(string source, int start, int end, string dest, int dstart, int dend)
		{
			int keep = _max - (dest.Length - (dend - dstart));
			if (keep <= 0)
				return string.Empty;
			return keep >= end - start ? null : source.Substring(start, keep);
		}
	}
}

namespace Android.Text.Method
{
	public interface IKeyListener
	{
	}

	/// <summary>A key listener that takes only the given characters.</summary>
	public class DigitsKeyListener : Java.Lang.Object, IKeyListener
	{
		private DigitsKeyListener(string accepted)
		{
			Accepted = accepted;
		}

		public string Accepted { get; }

		public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
	}
}
