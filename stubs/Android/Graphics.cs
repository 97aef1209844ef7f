// Stands in for android.graphics and android.util of the Android API (Mono.Android, not served
// here): colours, typefaces, a drawable that keeps its colour filter, rectangles, display metrics
// and attribute sets. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
	public readonly struct Color : IEquatable<Color>
	{
		private readonly uint _argb;

		public Color(int argb)
		{
			_argb = unchecked((uint)argb);
		}

		public static Color Black => new Color(unchecked((int)0xFF000000));

		public static Color Red => new Color(unchecked((int)0xFFFF0000));

		public static Color Transparent => new Color(0);

		public byte A => (byte)(_argb >> 24);

		/// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string text)
		{
			var argb = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			// This stub reads hex digits only, so a colour name throws FormatException here, while
			// Android accepts names such as "red". A short form like "#FFF" gets alpha 0 here,
			// where Android rejects it.
			return new Color(unchecked((int)(text.Length == 7 ? argb | 0xFF000000 : argb)));
		}

		public static implicit operator int(Color color) => unchecked((int)color._argb);

		public static bool operator ==(Color left, Color right) => left._argb == right._argb;

		public static bool operator !=(Color left, Color right) => left._argb != right._argb;

		public bool Equals(Color other) => _argb == other._argb;

		public override bool Equals(object? obj) => obj is Color other && Equals(other);

		public override int GetHashCode() => (int)_argb;
	}

	public enum TypefaceStyle
	{
		Normal,
		Bold,
		Italic,
		BoldItalic
	}

	public class Typeface : Java.Lang.Object
	{
		private Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);

		public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

		public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal);

		public string Family { get; }

		public TypefaceStyle Style { get; }

		public static Typeface Create(Typeface? family, TypefaceStyle style)
		{
			family ??= Default;
			return family.Style == style ? family : new Typeface(family.Family, style);
		}
	}

	public class PorterDuff
	{
		public enum Mode
		{
			Clear,
			Src,
			SrcOver,
			SrcAtop
		}
	}

	/// <summary>
	/// Empty here, unlike Android's Rect, which has left, top, right and bottom.
	/// </summary>
	public class Rect
	{
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Color? ColorFilter { get; private set; }

		/// <summary>
		/// The stub ignores mode and only keeps the colour, unlike Android, which blends the filter
		/// using that mode.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			ColorFilter = color;
		}

		public void ClearColorFilter()
		{
			ColorFilter = null;
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px,
		Dip,
		Sp
	}

	public class DisplayMetrics
	{
		public float ScaledDensity { get; set; } = 1f;
	}

	public interface IAttributeSet
	{
		int AttributeCount { get; }

		int GetAttributeNameResource(int index);

		string? GetAttributeValue(int index);
	}

	/// <summary>The attributes of one element of a layout, as resource id and value text.</summary>
	public class AttributeSet : IAttributeSet
	{
		private readonly List<(int Id, string Value)> _attributes = new();

		public AttributeSet Add(int attributeId, string value)
		{
			_attributes.Add((attributeId, value));
			return this;
		}

		public int AttributeCount => _attributes.Count;

		public int GetAttributeNameResource(int index) => _attributes[index].Id;

		public string? GetAttributeValue(int index) => _attributes[index].Value;
	}
}
