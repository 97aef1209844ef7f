// Stands in for android.content and android.app of the Android API (Mono.Android, not served
// here): a context with its resources, drawables, theme and services, a clipboard that holds
// text, styled attributes read from an attribute set, an activity with its window, and a dialog
// builder.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Graphics;
using Android.Util;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string InputMethodService = "input_method";

		private readonly Dictionary<string, object> _services = new();

		public Context()
		{
			_services[ClipboardService] = new ClipboardManager();
			_services[InputMethodService] = new Android.Views.InputMethods.InputMethodManager();
		}

		public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

		public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();

		/// <summary>Gives a blank drawable for a drawable resource id; no art is loaded here.</summary>
		public Android.Graphics.Drawables.Drawable? GetDrawable(int id)
		{
			return new Android.Graphics.Drawables.Drawable();
		}

		public object? GetSystemService(string name)
		{
			return _services.TryGetValue(name, out var service) ? service : null;
		}
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public string? Text { get; set; }
	}

	public interface IDialogInterface
	{
	}

	public class DialogClickEventArgs : EventArgs
	{
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public class Theme : Java.Lang.Object
		{
			/// <summary>Picks from the attribute set the values of the attributes in attrs.</summary>
			public TypedArray ObtainStyledAttributes(IAttributeSet? set, int[] attrs, int defStyleAttr, int defStyleRes)
			{
				var values = new string?[attrs.Length];
				for (int i = 0; set != null && i < set.AttributeCount; i++)
				{
					int index = Array.IndexOf(attrs, set.GetAttributeNameResource(i));
					if (index >= 0)
						values[index] = set.GetAttributeValue(i);
				}

				return new TypedArray(values);
			}
		}
	}

	public class TypedArray : Java.Lang.Object
	{
		private readonly string?[] _values;

		internal TypedArray(string?[] values)
		{
			_values = values;
		}

		public string? GetString(int index) => _values[index];

		public bool GetBoolean(int index, bool defValue) => _values[index] is string v ? bool.Parse(v) : defValue;

		public int GetInt(int index, int defValue) => _values[index] is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defValue;

		public float GetFloat(int index, float defValue) => _values[index] is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defValue;

		public Color GetColor(int index, int defValue) => _values[index] is string v ? Color.ParseColor(v) : new Color(defValue);

		public void Recycle()
		{
		}
	}
}

namespace Android.App
{
	using Android.Content;

	public class Activity : Context
	{
		public Android.Views.Window Window { get; } = new Android.Views.Window();
	}

	public class AlertDialog : Java.Lang.Object
	{
		public string? Title { get; private set; }

		public string? Message { get; private set; }

		public bool IsShowing { get; private set; }

		public void SetTitle(string title) => Title = title;

		public void SetMessage(string message) => Message = message;

		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
		}

		public void Show() => IsShowing = true;

		public class Builder
		{
			public Builder(Context context)
			{
			}

			public AlertDialog Create() => new AlertDialog();
		}
	}
}
