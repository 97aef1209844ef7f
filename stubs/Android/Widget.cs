// Stands in for android.widget of the Android API (Mono.Android, not served here): a TextView and
// EditText whose buffer, selection, filters, watchers, editor actions and context menu behave as
// on a device when text is set or edited through the API, and the android.R.id values of the
// context menu. Only the members that src/ calls.
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		private readonly StringBuilder _buffer = new StringBuilder();
		private readonly Editable _editable;
		private IInputFilter[] _filters = Array.Empty<IInputFilter>();
		private Drawable?[] _compoundDrawables = new Drawable?[4];
		private int _notifiedStart;
		private int _notifiedEnd;

		public TextView(Context context)
			: base(context)
		{
			_editable = new Editable(this);
			TextSize = 14f * context.Resources.DisplayMetrics.ScaledDensity;
		}

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
			_editable = new Editable(this);
		}

		public enum BufferType
		{
			Normal,
			Spannable,
			Editable
		}

		public event EventHandler<TextChangedEventArgs>? BeforeTextChanged;

		public event EventHandler<TextChangedEventArgs>? TextChanged;

		public event EventHandler<EditorActionEventArgs>? EditorAction;

		public string? Text
		{
			get => _buffer.ToString();
			set => SetText(value, BufferType.Editable);
		}

		public IEditable EditableText => _editable;

		public string? Hint { get; set; }

		public string? Error { get; set; }

		public virtual InputTypes InputType { get; set; } = InputTypes.ClassText;

		public ImeAction ImeOptions { get; set; }

		public IKeyListener? KeyListener { get; set; }

		/// <summary>The text size in pixels.</summary>
		public float TextSize { get; private set; }

		public virtual Typeface? Typeface { get; set; } = Typeface.Default;

		public int SelectionStart { get; private set; }

		public int SelectionEnd { get; private set; }

		public bool HasSelection => SelectionStart != SelectionEnd;

		/// <summary>
		/// A fixed 48 pixels in this stub; Android adds the drawable's width and the view's
		/// padding.
		/// </summary>
		public int CompoundPaddingLeft => _compoundDrawables[0] == null ? 0 : 48;

		public int CompoundPaddingRight => _compoundDrawables[2] == null ? 0 : 48;

		public Drawable?[] GetCompoundDrawables() => (Drawable?[])_compoundDrawables.Clone();

		public override bool OnCheckIsTextEditor() => true;

		public void SetText(string? text, BufferType type)
		{
			// The buffer type is ignored, and the text always goes into the editable buffer;
			// Android keeps a normal or spannable buffer when asked.
			_editable.Replace(0, _buffer.Length, text ?? string.Empty);
			SetSelectionCore(0, 0);
		}

		public virtual void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
		{
			TextSize = unit == ComplexUnitType.Px ? size : size * Context!.Resources.DisplayMetrics.ScaledDensity;
		}

		public virtual void SetTypeface(Typeface? tf, [GeneratedEnum] TypefaceStyle style)
		{
			Typeface = Typeface.Create(tf, style);
		}

		public void SetFilters(IInputFilter[] filters) => _filters = filters;

		public IInputFilter[] GetFilters() => _filters;

		public void SetCompoundDrawables(Drawable? left, Drawable? top, Drawable? right, Drawable? bottom)
		{
			_compoundDrawables = new[] { left, top, right, bottom };
		}

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable? left, Drawable? top, Drawable? right, Drawable? bottom)
		{
			// Drawable bounds are left as they are here; Android first sets each drawable's bounds
			// to its intrinsic size.
			SetCompoundDrawables(left, top, right, bottom);
		}

		public virtual void OnEditorAction(ImeAction actionCode)
		{
			// The event is only raised here; Android's TextView, when no listener handles it,
			// moves focus for Next and hides the keyboard for Done.
			EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
		}

		/// <summary>Select all, cut, copy and paste with the clipboard, by android.R.id.</summary>
		public virtual bool OnTextContextMenuItem(int id)
		{
			var clipboard = (ClipboardManager?)Context?.GetSystemService(Context.ClipboardService);
			int start = Math.Min(SelectionStart, SelectionEnd);
			int end = Math.Max(SelectionStart, SelectionEnd);
			switch (id)
			{
				case Resource.Id.SelectAll:
					SetSelectionCore(0, _buffer.Length);
					return true;
				case Resource.Id.Cut:
					clipboard!.Text = _buffer.ToString(start, end - start);
					_editable.Delete(start, end);
					return true;
				case Resource.Id.Copy:
					clipboard!.Text = _buffer.ToString(start, end - start);
					return true;
				case Resource.Id.Paste:
					_editable.Replace(start, end, clipboard?.Text ?? string.Empty);
					return true;
			}

			return false;
		}

		/// <summary>Delete removes the selection or the character before the caret; forward delete the one after.</summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent? e)
		{
			int start = Math.Min(SelectionStart, SelectionEnd);
			int end = Math.Max(SelectionStart, SelectionEnd);
			// Deletion happens whether or not a KeyListener is set; Android edits through the key
			// listener and does nothing without one.
			if (start == end && keyCode == Keycode.Del && start > 0)
				start--;
			else if (start == end && keyCode == Keycode.ForwardDel && end < _buffer.Length)
				end++;
			else if (start == end || (keyCode != Keycode.Del && keyCode != Keycode.ForwardDel))
				return false;
			_editable.Delete(start, end);
			return true;
		}

		protected virtual void OnSelectionChanged(int selStart, int selEnd)
		{
		}

		protected void SetSelectionCore(int start, int end)
		{
			if (start < 0 || end < 0 || start > _buffer.Length || end > _buffer.Length)
				throw new IndexOutOfRangeException($"setSelection {start}, {end} is out of bounds; length {_buffer.Length}");
			SelectionStart = start;
			SelectionEnd = end;
			NotifySelection();
		}

		private void NotifySelection()
		{
			if (_notifiedStart == SelectionStart && _notifiedEnd == SelectionEnd)
				return;
			_notifiedStart = SelectionStart;
			_notifiedEnd = SelectionEnd;
			OnSelectionChanged(SelectionStart, SelectionEnd);
		}

		/// <summary>Moves a selection edge as the caret spans of a device do across a replacement.</summary>
		private static int Adjust(int position, int start, int end, int length)
		{
			if (position < start)
				return position;
			return position >= end ? position + length - (end - start) : start + length;
		}

		private sealed class Editable : IEditable
		{
			private readonly TextView _view;

			public Editable(TextView view)
			{
				_view = view;
			}

			public int Length() => _view._buffer.Length;

			public IEditable Replace(int start, int end, string text)
			{
				var buffer = _view._buffer;
				string before = buffer.ToString();
				foreach (var filter in _view._filters)
					text = filter.Filter(text, 0, text.Length, before, start, end) ?? text;
				_view.BeforeTextChanged?.Invoke(_view, new TextChangedEventArgs(before, start, end - start, text.Length));
				buffer.Remove(start, end - start).Insert(start, text);
				_view.SelectionStart = Adjust(_view.SelectionStart, start, end, text.Length);
				_view.SelectionEnd = Adjust(_view.SelectionEnd, start, end, text.Length);
				_view.TextChanged?.Invoke(_view, new TextChangedEventArgs(buffer.ToString(), start, end - start, text.Length));
				_view.NotifySelection();
				return this;
			}

			public IEditable Insert(int where, string text) => Replace(where, where, text);

			public IEditable Delete(int start, int end) => Replace(start, end, string.Empty);

			public IEditable Append(string text) => Replace(_view._buffer.Length, _view._buffer.Length, text);

			public void Clear() => Replace(0, _view._buffer.Length, string.Empty);

			public override string ToString() => _view._buffer.ToString();
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent? e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }

			public ImeAction ActionId { get; }

			public KeyEvent? Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context)
			: base(context)
		{
		}

		/// <summary>
		/// The attribute set and style arguments are ignored in this stub; Android reads the view's
		/// attributes and styles from them.
		/// </summary>
		public EditText(Context context, IAttributeSet? attrs)
			: base(context)
		{
		}

		public EditText(Context context, IAttributeSet? attrs, int defStyleAttr)
			: base(context)
		{
		}

		public EditText(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes)
			: base(context)
		{
		}

		protected EditText(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public void SetSelection(int index) => SetSelectionCore(index, index);

		public void SetSelection(int start, int stop) => SetSelectionCore(start, stop);
	}
}

namespace Android
{
	public static class Resource
	{
		/// <summary>The android.R.id values of the text context menu.</summary>
		public static class Id
		{
			public const int SelectAll = 16908319;
			public const int Cut = 16908320;
			public const int Copy = 16908321;
			public const int Paste = 16908322;
		}
	}
}
