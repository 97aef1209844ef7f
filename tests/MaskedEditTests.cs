/*
 * Drives the masked edit control through Android-style views. Each test builds its view with
 * Create, which attaches it to the shared activity's window, sets the mask type and then the mask,
 * and gives it focus. Type then feeds characters one at a time as inserts at the caret. Asserts
 * read back Text (what the field shows), Value (shaped by ValueMaskFormat), SelectionStart and the
 * hints that MaskInputRejected reports. Key, touch and context-menu input goes through the view's
 * dispatch methods. The last tests drive the control through the host's composition batch and
 * binding controller, and check the reflection registry.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using SolmeTix.Trimming;
using Xunit;

namespace SolmeTix.MaskedEdit.Tests
{
	public class MaskedEditTests
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so each test gets its own
		/// activity, window and clipboard.
		/// </summary>
		private readonly Activity _activity = new Activity();

		private MaskedEdit Create(string mask, MaskType type = MaskType.Standard)
		{
			var view = new MaskedEdit(_activity);
			// Attaching before RequestFocus gives the view a window token and lets the window
			// record it as the current focus.
			_activity.Window.AddView(view);
			view.MaskType = type;
			view.Mask = mask;
			view.RequestFocus();
			return view;
		}

		/// <summary>
		/// Each character is its own Insert at the current caret, so the control handles one
		/// keystroke per change, and the caret it leaves decides where the next character goes.
		/// </summary>
		private static void Type(MaskedEdit view, string text)
		{
			foreach (char c in text)
				view.EditableText.Insert(view.SelectionStart, c.ToString());
		}

		private static List<MaskedTextResultHint> Rejections(MaskedEdit view)
		{
			var hints = new List<MaskedTextResultHint>();
			// The handler is added after Create, so only rejections from later input are
			// collected.
			view.MaskInputRejected += (s, e) => hints.Add(e.RejectionHint);
			return hints;
		}

		[Fact]
		public void StandardMaskFillsEditPositionsSkipsLiteralsAndRejectsWithHint()
		{
			// 1 and 2 fill the first two digit slots. x is refused with DigitExpected, and 3 then
			// takes the third slot. The ") " literals are skipped, Q fills L, and after skipping
			// "-" the 5 fills a.
			var view = Create("(000) L-a");
			var hints = Rejections(view);
			Type(view, "12x3Q5");
			Assert.Equal("(123) Q-5", view.Text);
			Assert.Equal(new[] { MaskedTextResultHint.DigitExpected }, hints);
			// Index 6 is the L slot, which already holds Q, so typing 7 there is refused with
			// LetterExpected and the text stays the same.
			view.SetSelection(6);
			Type(view, "7");
			Assert.Equal(MaskedTextResultHint.LetterExpected, hints[1]);
			Assert.Equal("(123) Q-5", view.Text);
		}

		[Fact]
		public void RegexMaskAcceptsMatchingAndRejectsOthers()
		{
			// A fits the first class. 5 is refused with LetterExpected because the second position
			// still wants A to C. B completes the pair, the "-" appears on its own, and 9 matches
			// \d.
			var view = Create("[A-C]{2}-\\d", MaskType.Regex);
			var hints = Rejections(view);
			Type(view, "A5B9");
			Assert.Equal("AB-9", view.Text);
			Assert.Equal(new[] { MaskedTextResultHint.LetterExpected }, hints);
		}

		/// <summary>
		/// "(000)" with 12 typed leaves one prompt. Each format keeps or drops that "_" and the
		/// parentheses, and after focus leaves, the last ValueChanged argument must equal Value.
		/// </summary>
		[Theory]
		[InlineData(MaskFormat.IncludePromptAndLiterals, "(12_)")]
		[InlineData(MaskFormat.IncludeLiterals, "(12)")]
		[InlineData(MaskFormat.IncludePrompt, "12_")]
		[InlineData(MaskFormat.ExcludePromptAndLiterals, "12")]
		public void ValueFollowsValueMaskFormat(MaskFormat format, string expected)
		{
			var view = Create("(000)");
			var values = new List<object>();
			view.ValueChanged += (s, e) => values.Add(e.Value);
			view.ValueMaskFormat = format;
			Type(view, "12");
			view.ClearFocus();
			Assert.Equal(expected, view.Value);
			Assert.Equal(expected, values[^1]);
		}

		[Fact]
		public void ValueSetFromCodeFillsTheMask()
		{
			// A Value set from code fills the edit slots in order, so 12345 shows as "(123) 45_".
			// Changing ValueMaskFormat afterwards makes the same Value read back without prompt or
			// literals.
			var view = Create("(000) 000");
			view.Value = "12345";
			Assert.Equal("(123) 45_", view.Text);
			view.ValueMaskFormat = MaskFormat.ExcludePromptAndLiterals;
			Assert.Equal("12345", view.Value);
		}

		[Theory]
		[InlineData(MaskType.Standard, "000-000")]
		[InlineData(MaskType.Regex, "\\d{3}-\\d{3}")]
		public void BackspaceDeleteAndClearRestorePrompts(MaskType type, string mask)
		{
			// Del at the end turns the 6 back into a prompt instead of shortening the text, so the
			// layout keeps its length. Forward delete at 1 blanks the 2 and leaves the caret at 1.
			// A touch at the right edge of the 200-pixel-wide view then resets every slot to a
			// prompt.
			var view = Create(mask, type);
			Type(view, "123456");
			Assert.Equal("123-456", view.Text);
			view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del));
			Assert.Equal("123-45_", view.Text);
			view.SetSelection(1);
			view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.ForwardDel));
			Assert.Equal("1_3-45_", view.Text);
			Assert.Equal(1, view.SelectionStart);
			view.Layout(0, 0, 200, 40);
			view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 200));
			Assert.Equal("___-___", view.Text);
		}

		[Fact]
		public void CutCopyHonourFormatAndPasteFitsTheMask()
		{
			// Under ExcludePromptAndLiterals, copying 0..5, "(123)", puts only 123 on the
			// clipboard. Cutting 6..9 copies 456 and turns those slots back into prompts. The
			// pasted "(987) 65" has its literals lined up with the mask's own. Value, in its
			// default format, keeps prompt and literals, so it matches Text.
			var view = Create("(000) 000");
			var clipboard = (ClipboardManager)_activity.GetSystemService(Context.ClipboardService)!;
			Type(view, "123456");
			view.CutCopyMaskFormat = MaskFormat.ExcludePromptAndLiterals;
			view.SetSelection(0, 5);
			view.OnTextContextMenuItem(Android.Resource.Id.Copy);
			Assert.Equal("123", clipboard.Text);
			view.SetSelection(6, 9);
			view.OnTextContextMenuItem(Android.Resource.Id.Cut);
			Assert.Equal("456", clipboard.Text);
			Assert.Equal("(123) ___", view.Text);
			clipboard.Text = "(987) 65";
			view.OnTextContextMenuItem(Android.Resource.Id.Paste);
			Assert.Equal("(987) 65_", view.Text);
			Assert.Equal("(987) 65_", view.Value);
		}

		[Fact]
		public void PhoneNumericPasteDropsTheMaskPrefix()
		{
			// The clipboard text repeats the mask's +1 prefix and uses dots. With PhoneNumeric
			// input the prefix is dropped, and 555, 123 and 4567 fill the ten digit slots.
			var view = Create("+1 (000) 000-0000");
			view.ControlInputType = InputType.PhoneNumeric;
			((ClipboardManager)_activity.GetSystemService(Context.ClipboardService)!).Text = "+1 555.123.4567";
			view.OnTextContextMenuItem(Android.Resource.Id.Paste);
			Assert.Equal("+1 (555) 123-4567", view.Text);
		}

		[Fact]
		public void FocusShowsPromptsHidesThemOnLeaveAndValidates()
		{
			// While focused, the empty layout shows prompts. With HidePromptOnLeave, prompts
			// become spaces once focus leaves, but Value still reports them. LostFocus is the
			// default mode, so leaving with two of six digits sets HasError and tints the
			// background with ErrorBorderColor. Refocusing brings the prompts back, and leaving
			// with all six filled clears the error and the colour filter.
			var view = Create("000-000");
			Assert.Equal("___-___", view.Text);
			view.HidePromptOnLeave = true;
			Assert.Equal(InputValidationMode.LostFocus, view.ValidationMode);
			Type(view, "12");
			view.ClearFocus();
			Assert.Equal("12 -   ", view.Text);
			Assert.True(view.HasError);
			Assert.Equal(view.ErrorBorderColor, view.Background!.ColorFilter);
			Assert.Equal("12_-___", view.Value);
			view.RequestFocus();
			Assert.Equal("12_-___", view.Text);
			view.SetSelection(2);
			Type(view, "3456");
			view.ClearFocus();
			Assert.False(view.HasError);
			Assert.Null(view.Background!.ColorFilter);
		}

		[Fact]
		public void EmptyLayoutIsClearedWhenFocusLeaves()
		{
			// When nothing has been typed, leaving focus blanks the display. Value may be null or
			// empty, and both pass.
			var view = Create("000");
			view.ClearFocus();
			Assert.Equal(string.Empty, view.Text);
			Assert.Equal(string.Empty, view.Value ?? string.Empty);
		}

		[Fact]
		public void KeyPressModeValidatesWhileTyping()
		{
			// In KeyPress mode validation runs on each change: one of two digits raises the error
			// at once, and the second clears it.
			var view = Create("00");
			view.ValidationMode = InputValidationMode.KeyPress;
			Type(view, "1");
			Assert.True(view.HasError);
			Type(view, "2");
			Assert.False(view.HasError);
			Assert.Equal("12", view.Value);
		}

		[Fact]
		public void PasswordCharMasksTextAndDelayRevealsTypedCharacter()
		{
			// PasswordChar hides typed digits in Text but not in Value, and prompts stay visible.
			// With the delay on, the freshly typed 3 still shows after 1100 ms, short of 1.5 s,
			// and is masked after 500 ms more, 1600 in all.
			var view = Create("000");
			view.ValidationMode = InputValidationMode.KeyPress;
			view.PasswordChar = '*';
			Type(view, "12");
			Assert.Equal("**_", view.Text);
			Assert.Equal("12_", view.Value);
			view.EnablePasswordDelay = true;
			view.PasswordDelayDuration = 1.5;
			Type(view, "3");
			Looper.RunPending(1100);
			Assert.Equal("**3", view.Text);
			Looper.RunPending(500);
			Assert.Equal("***", view.Text);
		}

		[Fact]
		public void MaskPromptAndCultureChangesAtRunTime()
		{
			// Here the dot follows the culture: en-US shows ".", and de-DE redraws it as ","
			// without losing the typed 12. A new PromptChar redraws the empty slots. A new mask
			// refits the value 1234 as "12-34", and after switching to a regex mask, typing from 0
			// shows only the matched letters.
			var view = Create("00.00");
			view.Culture = new CultureInfo("en-US");
			Type(view, "12");
			view.PromptChar = '#';
			Assert.Equal("12.##", view.Text);
			view.Culture = new CultureInfo("de-DE");
			Assert.Equal("12,##", view.Text);
			view.Value = "1234";
			view.Mask = "00-00";
			Assert.Equal("12-34", view.Text);
			view.MaskType = MaskType.Regex;
			view.Mask = "[a-z]{2}";
			view.SetSelection(0);
			Type(view, "ab");
			Assert.Equal("ab", view.Text);
		}

		[Fact]
		public void CursorPositionMovesCaretAndRaisesChanging()
		{
			var view = Create("000-000");
			Type(view, "123456");
			// The handler is added after typing, so anything it records comes from setting
			// CursorPosition. The new position arrives as a double.
			var raised = new List<double>();
			view.CursorPositionChanging += (s, e) => raised.Add(e.NewValue);
			view.CursorPosition = 2;
			Assert.Equal(2, view.SelectionStart);
			Assert.NotEmpty(raised);
		}

		[Fact]
		public void WithoutSkipLiteralsTypingOnALiteralIsRejected()
		{
			// With SkipLiterals off, the 2 typed with the caret on the "-" literal is refused with
			// UnavailableEditPosition rather than jumping past it, so the second slot stays a
			// prompt.
			var view = Create("0-0");
			view.SkipLiterals = false;
			var hints = Rejections(view);
			Type(view, "12");
			Assert.Equal("1-_", view.Text);
			Assert.Equal(new[] { MaskedTextResultHint.UnavailableEditPosition }, hints);
		}

		[Fact]
		public void ClearButtonShowsWhileEditing()
		{
			// WhileEditing shows a right compound drawable once text is typed. That drawable gives
			// 48 pixels of right padding, so in the 100-wide view the hit area is x ≥ 52. A touch
			// at 10 misses it; one at 90 resets the text to prompts, puts the caret at 0 and hides
			// the drawable.
			var view = Create("000");
			view.ClearButtonVisibility = ClearButtonVisibilityMode.WhileEditing;
			Type(view, "12");
			Assert.NotNull(view.GetCompoundDrawables()[2]);
			view.Layout(0, 0, 100, 40);
			view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 10));
			Assert.Equal("12_", view.Text);
			view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 90));
			Assert.Equal("___", view.Text);
			Assert.Equal(0, view.SelectionStart);
			Assert.Null(view.GetCompoundDrawables()[2]);
			// A null mask leaves a plain text field. "hello" is kept as typed, and the clear
			// button empties the text outright, since there are no prompts to restore.
			var plain = Create(null!);
			plain.ClearButtonVisibility = ClearButtonVisibilityMode.WhileEditing;
			Type(plain, "hello");
			plain.Layout(0, 0, 100, 40);
			plain.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 90));
			Assert.Equal(string.Empty, plain.Text);
		}

		[Fact]
		public void XmlAttributesAreApplied()
		{
			// Attribute values arrive as strings. The asserts below map maskType 1 to Regex,
			// valueMaskFormat 3 to ExcludePromptAndLiterals and validationMode 1 to KeyPress. The
			// six-digit colour comes back with a full alpha byte. The value 4 fills one of the two
			// [0-9] slots, and the other shows the # prompt.
			var attributes = new AttributeSet()
				.Add(Resource.Attribute.mask, "[0-9]{2}")
				.Add(Resource.Attribute.maskType, "1")
				.Add(Resource.Attribute.promptChar, "#")
				.Add(Resource.Attribute.valueMaskFormat, "3")
				.Add(Resource.Attribute.validationMode, "1")
				.Add(Resource.Attribute.errorBorderColor, "#00FF00")
				.Add(Resource.Attribute.value, "4");
			var view = new MaskedEdit(_activity, attributes);
			Assert.Equal(MaskType.Regex, view.MaskType);
			Assert.Equal('#', view.PromptChar);
			Assert.Equal(MaskFormat.ExcludePromptAndLiterals, view.ValueMaskFormat);
			Assert.Equal(InputValidationMode.KeyPress, view.ValidationMode);
			Assert.Equal(0xFF00FF00u, (uint)(int)view.ErrorBorderColor);
			Assert.Equal("4", view.Value);
			Assert.Equal("4#", view.Text);
		}

		[Fact]
		public void BinderSyncsFrameAndViewAndUnbindRemovesHandlers()
		{
			// The module registers the binder's factory in the batch, and Attach binds the
			// resolved binder to the view and frame. Frame settings map onto the view: DisplayHint
			// to Hint, ReturnKeyType Next to ImeAction.Next, Numeric to a decimal number class,
			// and Text 12 to Value under the exclude format.
			var batch = new CompositionBatch();
			new MaskedEditorModule().RegisterServices(batch);
			var binder = batch.ResolveController<MaskedEditWithMaskedEditorFrameBinder>();
			var view = new MaskedEdit(_activity) { ValidationMode = InputValidationMode.KeyPress };
			_activity.Window.AddView(view);
			var frame = new MaskedEditorFrame { Mask = "000", PromptChar = '#', DisplayHint = "code", ReturnKeyType = EditorRequestType.Next, InputType = InputType.Numeric, MaskFormat = MaskFormat.ExcludePromptAndLiterals, Text = "12" };
			var requests = new List<EditorRequestType>();
			frame.EditorActionRequested += (s, e) => requests.Add(e);
			binder.Attach(view, frame);
			Assert.Equal("000", view.Mask);
			Assert.Equal('#', view.PromptChar);
			Assert.Equal("code", view.Hint);
			Assert.Equal(ImeAction.Next, view.ImeOptions);
			Assert.Equal(InputTypes.ClassNumber | InputTypes.NumberFlagDecimal, view.InputType);
			Assert.Equal("12", view.Value);

			// Focusing the view marks the frame Active, and typing 3 into the third slot flows
			// back to frame.Text. The editor action is reported as the frame's ReturnKeyType,
			// Next, even though the keyboard sent Done. A later Password input type still reaches
			// the view while it is bound.
			view.RequestFocus();
			Assert.True(frame.Active);
			view.SetSelection(2);
			Type(view, "3");
			Assert.Equal("123", frame.Text);
			view.OnEditorAction(ImeAction.Done);
			Assert.Equal(new[] { EditorRequestType.Next }, requests);
			frame.InputType = InputType.Password;
			Assert.Equal(InputTypes.ClassText | InputTypes.TextVariationPassword, view.InputType);

			// After Detach neither direction syncs: losing focus leaves the frame Active, and
			// setting frame.Text leaves Value at 123.
			binder.Detach();
			view.ClearFocus();
			frame.Text = "9";
			Assert.True(frame.Active);
			Assert.Equal("123", view.Value);
		}

		[Fact]
		public void ModuleInitializerRegistersTheBinderType()
		{
			// This file never calls Register, so the test passes only if loading the assembly
			// registered the binder type.
			Assert.True(ReflectionTypes.IsRegistered(typeof(MaskedEditWithMaskedEditorFrameBinder)));
		}
	}
}
