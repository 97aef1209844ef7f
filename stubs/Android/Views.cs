// Stands in for android.view and its input methods of the Android API (Mono.Android, not served
// here): a view with focus, key and touch dispatch, layout bounds and window attachment; the
// window; the input method manager. Only the members that src/ calls, with plain working behaviour.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
	public enum FocusSearchDirection
	{
		Backward = 1,
		Forward = 2,
		Down = 130
	}

	public enum LayoutDirection
	{
		Ltr,
		Rtl
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateHidden = 2,
		StateVisible = 4
	}

	public enum Keycode
	{
		Home = 3,
		Del = 67,
		ForwardDel = 112
	}

	public enum KeyEventActions
	{
		Down,
		Up
	}

	public enum MotionEventActions
	{
		Down,
		Up,
		Move
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		private readonly float _x;

		private MotionEvent(MotionEventActions action, float x)
		{
			Action = action;
			_x = x;
		}

		public MotionEventActions Action { get; }

		public static MotionEvent Obtain(MotionEventActions action, float x) => new MotionEvent(action, x);

		public float GetX() => _x;
	}

	/// <summary>Holds the soft input mode and the view that has focus in it.</summary>
	public class Window : Java.Lang.Object
	{
		public SoftInput SoftInputMode { get; private set; }

		public View? CurrentFocus { get; internal set; }

		public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

		public void AddView(View view) => view.DispatchAttachedToWindow(this);

		public void RemoveView(View view) => view.DispatchDetachedFromWindow();
	}

	public class View : Java.Lang.Object
	{
		private IOnTouchListener? _touchListener;
		private Window? _window;

		public View(Context context)
		{
			Context = context;
		}

		protected View(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public Context? Context { get; }

		public Drawable? Background { get; set; } = new Drawable();

		public int Left { get; private set; }

		public int Right { get; private set; }

		public LayoutDirection LayoutDirection { get; set; }

		public bool IsFocused { get; private set; }

		public bool HasFocus => IsFocused;

		/// <summary>The view that FocusSearch finds forward from this one.</summary>
		public View? NextFocusForward { get; set; }

		public IBinder? WindowToken { get; private set; }

		public event EventHandler<FocusChangeEventArgs>? FocusChange;

		public event EventHandler<KeyEventArgs>? KeyPress;

		public void Layout(int left, int top, int right, int bottom)
		{
			// Only the left and right edges are kept here; Android also stores top and bottom.
			Left = left;
			Right = right;
		}

		public View? FocusSearch(FocusSearchDirection direction)
		{
			// Only Forward finds a view here, the one set in NextFocusForward; Android asks the
			// view hierarchy to search.
			return direction == FocusSearchDirection.Forward ? NextFocusForward : null;
		}

		public virtual bool OnCheckIsTextEditor() => false;

		public bool RequestFocus()
		{
			// Focus is always taken and true returned; Android returns false for a view that
			// cannot take focus.
			if (IsFocused)
				return true;
			_window?.CurrentFocus?.ClearFocus();
			IsFocused = true;
			if (_window != null)
				_window.CurrentFocus = this;
			OnFocusChanged(true, FocusSearchDirection.Down, null);
			return true;
		}

		public void ClearFocus()
		{
			if (!IsFocused)
				return;
			IsFocused = false;
			if (_window?.CurrentFocus == this)
				_window.CurrentFocus = null;
			OnFocusChanged(false, FocusSearchDirection.Forward, null);
		}

		protected virtual void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect? previouslyFocusedRect)
		{
			FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
		}

		public void SetOnTouchListener(IOnTouchListener? listener) => _touchListener = listener;

		public bool DispatchTouchEvent(MotionEvent e)
		{
			if (_touchListener != null && _touchListener.OnTouch(this, e))
				return true;
			return OnTouchEvent(e);
		}

		/// <summary>
		/// Every touch counts as handled here; Android's View handles it only when the view is
		/// clickable.
		/// </summary>
		public virtual bool OnTouchEvent(MotionEvent? e) => true;

		/// <summary>Offers the key to KeyPress first; an unhandled key gets the default action.</summary>
		public bool DispatchKeyEvent(KeyEvent e)
		{
			var args = new KeyEventArgs(false, e.KeyCode, e);
			KeyPress?.Invoke(this, args);
			// The key action is not checked, so a key-up event also reaches OnKeyDown; Android
			// sends it to OnKeyUp.
			return args.Handled || OnKeyDown(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent? e) => false;

		internal void DispatchAttachedToWindow(Window window)
		{
			_window = window;
			WindowToken = new Binder();
			OnAttachedToWindow();
		}

		internal void DispatchDetachedFromWindow()
		{
			ClearFocus();
			OnDetachedFromWindow();
			_window = null;
			WindowToken = null;
		}

		protected virtual void OnAttachedToWindow()
		{
		}

		protected virtual void OnDetachedFromWindow()
		{
		}

		public interface IOnTouchListener
		{
			bool OnTouch(View? v, MotionEvent? e);
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent? e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }

			public Keycode KeyCode { get; }

			public KeyEvent? Event { get; }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Unspecified = 0,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7
	}

	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	/// <summary>Shows and hides the soft keyboard for a view.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsSoftInputShown { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags) => IsSoftInputShown = true;

		public bool HideSoftInputFromWindow(IBinder? windowToken, int flags)
		{
			if (windowToken == null)
				return false;
			IsSoftInputShown = false;
			return true;
		}
	}
}
