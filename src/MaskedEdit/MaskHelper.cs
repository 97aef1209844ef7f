using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// Keeps the mask positions of a MaskedEdit in its MaskWrapper, one per character of the text,
	/// and does the edits on them: typing, deleting, formatting the value and showing the text.
	/// </summary>
	internal class MaskHelper
	{
		private readonly MaskedEdit _view;

		public MaskHelper(MaskedEdit view)
		{
			_view = view;
		}

		private IList<MaskProperties> Elements => _view.MaskWrapper ?? (IList<MaskProperties>)new List<MaskProperties>();

		private bool HasMask => !string.IsNullOrEmpty(_view.Mask);

		private string Prompt => _view.PromptChar.ToString();

		public static bool IsASCIIAlphanumeric(char c)
		{
			return c < 128 && char.IsLetterOrDigit(c);
		}

		// **** MASK PARSING *****

		public void OnMaskChanged()
		{
			ParseMask();
			SetTextFromValue();
		}

		/// <summary>
		/// Rebuilds the positions from the mask, all showing the prompt, and the empty layout from them.
		/// </summary>
		private void ParseMask()
		{
			var elements = _view.MaskWrapper ??= new ObservableCollection<MaskProperties>();
			elements.Clear();
			var mask = _view.Mask ?? string.Empty;
			for (int i = 0; i < mask.Length; i++)
			{
				i = _view.MaskType == MaskType.Regex ? ParseRegex(mask, i, elements) : ParseStandard(mask, i, elements);
			}

			ResetMaskProperties();
			_view.DisplayText = Render(false);
		}

		public void OnMaskTypeChanged()
		{
			OnMaskChanged();
		}

		private int ParseStandard(string mask, int i, IList<MaskProperties> elements)
		{
			char c = mask[i];
			var culture = _view.Culture;
			switch (c)
			{
				case '0':
				case '9':
					elements.Add(new MaskProperties { RegularExpression = c.ToString(), IsDigit = true });
					break;
				case '#':
					elements.Add(new MaskProperties { RegularExpression = "#", IsDigitWithSign = true });
					break;
				case 'L':
				case '?':
					elements.Add(new MaskProperties { RegularExpression = c.ToString(), IsAlphabet = true });
					break;
				case 'A':
				case 'a':
					elements.Add(new MaskProperties { RegularExpression = c.ToString(), IsAlphaNumeric = true });
					break;
				case '&':
				case 'C':
					elements.Add(new MaskProperties { RegularExpression = c.ToString() });
					break;
				case '\\':
					if (i + 1 < mask.Length)
						AddLiteral(elements, mask[++i].ToString());
					break;
				case '.':
					AddLiteral(elements, culture.NumberFormat.NumberDecimalSeparator);
					break;
				case ',':
					AddLiteral(elements, culture.NumberFormat.NumberGroupSeparator);
					break;
				case ':':
					AddLiteral(elements, culture.DateTimeFormat.TimeSeparator);
					break;
				case '/':
					AddLiteral(elements, culture.DateTimeFormat.DateSeparator);
					break;
				case '$':
					AddLiteral(elements, culture.NumberFormat.CurrencySymbol);
					break;
				default:
					AddLiteral(elements, c.ToString());
					break;
			}

			return i;
		}

		/// <summary>
		/// Reads one regex token: \d, \w, a class such as [A-Z] or an escaped literal, with an
		/// optional {n}, {n,m} or ? after it. Other characters are literals.
		/// </summary>
		private int ParseRegex(string mask, int i, IList<MaskProperties> elements)
		{
			string? expression = null;
			if (mask[i] == '[' && mask.IndexOf(']', i) > i)
			{
				int end = mask.IndexOf(']', i);
				expression = mask.Substring(i, end - i + 1);
				i = end;
			}
			else if (mask[i] == '\\' && i + 1 < mask.Length && "dw".Contains(mask[i + 1]))
			{
				expression = mask.Substring(i++, 2);
			}
			else if (mask[i] == '\\' && i + 1 < mask.Length)
			{
				AddLiteral(elements, mask[++i].ToString());
				return i;
			}
			else if (mask[i] == '.')
			{
				expression = ".";
			}

			if (expression == null)
			{
				AddLiteral(elements, mask[i].ToString());
				return i;
			}

			int required = 1, total = 1;
			if (i + 1 < mask.Length && mask[i + 1] == '?')
			{
				required = 0;
				i++;
			}
			else if (i + 1 < mask.Length && mask[i + 1] == '{' && mask.IndexOf('}', i) > i)
			{
				int end = mask.IndexOf('}', i);
				var counts = mask.Substring(i + 2, end - i - 2).Split(',');
				required = int.Parse(counts[0], CultureInfo.InvariantCulture);
				total = counts.Length > 1 ? int.Parse(counts[1], CultureInfo.InvariantCulture) : required;
				i = end;
			}

			bool digit = IsMatch(expression, '5'), letter = IsMatch(expression, 'a') || IsMatch(expression, 'A');
			for (int k = 0; k < total; k++)
			{
				elements.Add(new MaskProperties
				{
					RegularExpression = k < required ? expression : expression + "?",
					IsDigit = digit && !letter,
					IsAlphabet = letter && !digit,
					IsAlphaNumeric = letter && digit
				});
			}

			return i;
		}

		private static void AddLiteral(IList<MaskProperties> elements, string text)
		{
			foreach (char c in text)
			{
				elements.Add(new MaskProperties { IsLiteral = true, MaskData = c.ToString() });
			}
		}

		// **** MATCHING *****

		private static bool IsMatch(string expression, char c)
		{
			return Regex.IsMatch(c.ToString(), "^(?:" + expression + ")$");
		}

		private bool Accepts(MaskProperties element, char c)
		{
			string expression = element.RegularExpression!;
			if (_view.MaskType == MaskType.Regex)
				return IsMatch(expression, c);

			switch (expression)
			{
				case "0": return char.IsDigit(c);
				case "9": return char.IsDigit(c) || c == ' ';
				case "#": return char.IsDigit(c) || c == '+' || c == '-' || c == ' ';
				case "L": return char.IsLetter(c);
				case "?": return char.IsLetter(c) || c == ' ';
				case "A": return IsASCIIAlphanumeric(c);
				case "a": return IsASCIIAlphanumeric(c) || c == ' ';
				case "&": return !char.IsWhiteSpace(c);
				default: return true;
			}
		}

		private bool IsOptional(MaskProperties element)
		{
			string expression = element.RegularExpression!;
			return _view.MaskType == MaskType.Regex ? expression.Length > 1 && expression.EndsWith("?") : "9#?aC".Contains(expression);
		}

		private bool IsFilled(MaskProperties element)
		{
			return element.IsLiteral != true && element.MaskData != Prompt;
		}

		/// <summary>
		/// Puts the typed character at the caret. A character equal to the literal at the caret
		/// steps over it, and so does one equal to the literal just passed; other literals are
		/// stepped over when skipLiterals is set. After the
		/// character, moveOverLiterals takes the caret past the literals that follow.
		/// </summary>
		public bool MatchWithMask(char c, bool skipLiterals, bool moveOverLiterals)
		{
			int position = _view.SelectionStart;
			if (!HasMask)
			{
				if (_view.PasswordChar == '\0')
					return true;
				_view.OriginalPasswordValue = _view.OriginalPasswordValue.Insert(position, c.ToString());
				_view.CharPosition = position;
				_view.MaskedText = new string(_view.PasswordChar, _view.OriginalPasswordValue.Length);
				_view.SetSelection(position + 1);
				return true;
			}

			var elements = Elements;
			while (position < elements.Count && elements[position].IsLiteral == true)
			{
				if (elements[position].MaskData == c.ToString())
				{
					_view.MaskedText = Render(false);
					_view.SetSelection(position + 1);
					return true;
				}

				if (!skipLiterals)
					return false;
				position++;
			}

			// The caret may already have moved past the literal that the character stands for.
			if (skipLiterals && position > 0 && elements[position - 1].IsLiteral == true && elements[position - 1].MaskData == c.ToString())
				return true;
			if (position >= elements.Count || !Accepts(elements[position], c))
				return false;

			elements[position].MaskData = c.ToString();
			_view.CharPosition = position;
			position++;
			while (moveOverLiterals && position < elements.Count && elements[position].IsLiteral == true)
				position++;

			_view.MaskedText = Render(false);
			_view.SetSelection(position);
			return true;
		}

		/// <summary>
		/// The edit position that a character typed at the given position goes to, or null.
		/// </summary>
		public MaskProperties? GetMaskProperty(int position)
		{
			var elements = Elements;
			while (_view.SkipLiterals && position < elements.Count && elements[position].IsLiteral == true)
				position++;
			return position >= 0 && position < elements.Count && elements[position].IsLiteral != true ? elements[position] : null;
		}

		// **** DELETING *****

		/// <summary>
		/// Clears the edit positions after decreasingValue up to deleteIndex and puts the caret at the first.
		/// </summary>
		public void BackSpace(int deleteIndex, int decreasingValue)
		{
			if (!HasMask)
			{
				if (_view.PasswordChar != '\0' && decreasingValue + 1 < _view.OriginalPasswordValue.Length)
				{
					int count = System.Math.Min(deleteIndex, _view.OriginalPasswordValue.Length) - decreasingValue;
					_view.OriginalPasswordValue = _view.OriginalPasswordValue.Remove(decreasingValue + 1, count);
					_view.MaskedText = new string(_view.PasswordChar, _view.OriginalPasswordValue.Length);
					_view.SetSelection(decreasingValue + 1);
				}

				return;
			}

			var elements = Elements;
			for (int i = System.Math.Max(decreasingValue + 1, 0); i <= deleteIndex && i < elements.Count; i++)
			{
				if (elements[i].IsLiteral != true)
					elements[i].MaskData = Prompt;
			}

			_view.MaskedText = Render(false);
			_view.SetSelection(System.Math.Min(System.Math.Max(decreasingValue + 1, 0), _view.MaskedText.Length));
		}

		/// <summary>
		/// Forward delete: clears the edit position at index, keeps the caret there and returns it.
		/// </summary>
		public int TextDelete(int index)
		{
			BackSpace(index, index - 1);
			return index;
		}

		public int RegExDelete(int index, ref int caretEnd)
		{
			return TextDelete(index);
		}

		// **** TEXT AND VALUE *****

		/// <summary>
		/// The masked text: literals, entered characters (or the password character) and prompts,
		/// shown as spaces when hidePrompt is set.
		/// </summary>
		private string Render(bool hidePrompt)
		{
			var text = new StringBuilder();
			foreach (var element in Elements)
			{
				if (IsFilled(element) && _view.PasswordChar != '\0')
					text.Append(_view.PasswordChar);
				else if (element.IsLiteral != true && !IsFilled(element) && hidePrompt)
					text.Append(' ');
				else
					text.Append(element.MaskData);
			}

			return text.ToString();
		}

		private string Format(MaskFormat format, int start, int end)
		{
			bool literals = format == MaskFormat.IncludeLiterals || format == MaskFormat.IncludePromptAndLiterals;
			bool prompts = format == MaskFormat.IncludePrompt || format == MaskFormat.IncludePromptAndLiterals;
			var text = new StringBuilder();
			var elements = Elements;
			for (int i = System.Math.Max(start, 0); i < end && i < elements.Count; i++)
			{
				var element = elements[i];
				if (element.IsLiteral == true ? literals : IsFilled(element) || prompts)
					text.Append(element.MaskData);
			}

			return text.ToString();
		}

		public string OnCutCopy(int start, int end)
		{
			return Format(_view.CutCopyMaskFormat, System.Math.Min(start, end), System.Math.Max(start, end));
		}

		public void ResetMaskProperties()
		{
			foreach (var element in Elements.Where(x => x.IsLiteral != true))
				element.MaskData = Prompt;
		}

		/// <summary>
		/// Fills the edit positions from Value in order. A character equal to the literal or the
		/// prompt at the next position takes that position; a character that no position takes is dropped.
		/// </summary>
		public void SetTextFromValue()
		{
			string value = _view.Value ?? string.Empty;
			if (!HasMask)
			{
				if (_view.PasswordChar != '\0')
				{
					_view.OriginalPasswordValue = value;
					value = new string(_view.PasswordChar, value.Length);
				}

				_view.MaskedText = value;
				return;
			}

			Fill(value);
			bool empty = !Elements.Any(IsFilled);
			_view.MaskedText = empty && !_view.IsFocussed ? string.Empty : Render(false);
		}

		private void Fill(IEnumerable<char> characters)
		{
			var elements = Elements;
			int position = 0;
			foreach (char c in characters)
			{
				for (int i = position; i < elements.Count; i++)
				{
					var element = elements[i];
					if (element.IsLiteral == true ? element.MaskData == c.ToString() : c == _view.PromptChar || Accepts(element, c))
					{
						if (element.IsLiteral != true)
							element.MaskData = c.ToString();
						position = i + 1;
						break;
					}

					if (element.IsLiteral != true)
						break;
				}
			}
		}

		public void SetValueFromText()
		{
			string value;
			if (!HasMask)
				value = _view.PasswordChar != '\0' ? _view.OriginalPasswordValue : _view.Text ?? string.Empty;
			else
				value = Elements.Any(IsFilled) ? Format(_view.ValueMaskFormat, 0, Elements.Count) : string.Empty;

			_view.UpdateValue(value, false);
		}

		/// <summary>
		/// True when a required edit position is still empty.
		/// </summary>
		public bool ValidateText()
		{
			return HasMask && Elements.Any(x => x.IsLiteral != true && !IsFilled(x) && !IsOptional(x));
		}

		// **** CARET *****

		/// <summary>
		/// Puts the caret on the first prompt at or after index, or at the end, and returns it.
		/// </summary>
		public int MoveToPrompt(int index)
		{
			var elements = Elements;
			int position = System.Math.Max(index, 0);
			while (position < elements.Count && (elements[position].IsLiteral == true || IsFilled(elements[position])))
				position++;
			position = System.Math.Min(position, _view.Text!.Length);
			_view.SetSelection(position);
			return position;
		}

		/// <summary>
		/// A tap past the first prompt puts the caret on that prompt.
		/// </summary>
		public void UpdateCursorPositionOnFocus()
		{
			if (!HasMask || !_view.IsFocussed)
				return;
			int prompt = MoveToPrompt(0);
			if (_view.SelectionStart > prompt)
				_view.SetSelection(prompt);
		}

		// **** PROMPTS, PASSWORD AND CULTURE *****

		/// <summary>
		/// Shows the prompts as spaces when hide is set, and shows them again when it is not.
		/// </summary>
		public void ModifyPromptOnFocus(bool hide)
		{
			if (HasMask && !string.IsNullOrEmpty(_view.MaskedText))
				_view.MaskedText = Render(hide);
		}

		public void OnHidePromptOnLeave()
		{
			if (!_view.IsFocussed)
				ModifyPromptOnFocus(_view.HidePromptOnLeave);
		}

		public void OnPromptCharChanged(char previous)
		{
			foreach (var element in Elements.Where(x => x.IsLiteral != true && x.MaskData == previous.ToString()))
				element.MaskData = Prompt;
			_view.DisplayText = Render(false);
			ModifyPromptOnFocus(!_view.IsFocussed && _view.HidePromptOnLeave);
		}

		public void OnPasswordCharChanged(char previous)
		{
			if (HasMask)
			{
				ModifyPromptOnFocus(!_view.IsFocussed && _view.HidePromptOnLeave);
				return;
			}

			if (previous == '\0')
				_view.OriginalPasswordValue = _view.Text ?? string.Empty;
			_view.MaskedText = _view.PasswordChar == '\0' ? _view.OriginalPasswordValue : new string(_view.PasswordChar, _view.OriginalPasswordValue.Length);
		}

		/// <summary>
		/// Rebuilds the positions with the new culture's separators and puts the entered characters back.
		/// </summary>
		public void OnCultureChanged(CultureInfo previous)
		{
			var entered = Elements.Where(x => x.IsLiteral != true).Select(x => x.MaskData).ToList();
			string text = _view.MaskedText;
			ParseMask();
			foreach (var (element, data) in Elements.Where(x => x.IsLiteral != true).Zip(entered))
				element.MaskData = data;
			if (!string.IsNullOrEmpty(text))
				_view.MaskedText = Render(!_view.IsFocussed && _view.HidePromptOnLeave);
		}
	}
}
