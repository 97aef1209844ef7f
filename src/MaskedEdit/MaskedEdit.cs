/*
 * Wraps an Android EditText so every edit goes through a MaskHelper, which owns the mask elements,
 * prompt layout and validation; this class reacts to the platform's text, key, selection, focus
 * and touch callbacks. Each user edit runs from BeforeTextChanged, which saves the old text, to
 * TextChanged, which picks a single-character, delete or paste path and rewrites the text through
 * the MaskedText setter. Flags such as isRendered and isEditableTextCleared stay set while the
 * control writes its own text, so the handlers ignore the echo of those writes. Focus changes swap
 * between the empty prompt layout and the hint, and validate in LostFocus mode. Several setters
 * call maskHelper, so the constructors must create it in OnLoading before any property is applied.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using InputType = SolmeTix.InputType;

namespace SolmeTix.MaskedEdit;

public class MaskedEdit : EditText, View.IOnTouchListener
{
    /// <summary>
    /// Characters a numeric, phone or date keyboard may always type once a mask is set; the
    /// InputType, Mask and PromptChar setters add the prompt and literal characters to this set for
    /// a DigitsKeyListener.
    /// </summary>
    const string KEYS = "1234567890,.-./:*#;N+()";
    bool hasError;
    bool isClearButtonPressed;
    bool isTextCleared;
    internal InputType ControlInputType { get; set; }
    bool hidePromptOnLeave;
    string valueText;
    string mask = string.Empty;
    char promptChar = '_';
    MaskType maskType;
    InputValidationMode validationMode;
    Color focusedBorderColor = Color.Black;
    string maskedText = string.Empty;
    string displayText = string.Empty;
    CultureInfo culture = CultureInfo.CurrentCulture;
    ObservableCollection<MaskProperties>? maskWrapper;
    bool isLoaded;
    MaskFormat valueMaskFormat = MaskFormat.IncludePromptAndLiterals;
    MaskFormat cutCopyMaskFormat = MaskFormat.IncludeLiterals;
    bool skipLiterals = true;
    Drawable drawable;
    Color borderColor;
    bool isFocussed;
    Typeface hintTypeface = Typeface.Default;
    Color errorBorderColor = Color.Red;
    string prevText;
    bool isRendered;
    bool isTextChanged;
    Android.Views.Window window;
    InputMethodManager? inputManager;
    MaskHelper? maskHelper;
    /// <summary>
    /// MaskedText as it stood when the current text change began; TextChanged compares it with the
    /// result to decide whether Value must be refreshed in KeyPress mode.
    /// </summary>
    string prevMask = string.Empty;
    bool isDeletePress;
    bool isCustomBorder;
    Typeface textTypeface = Typeface.Default;
    ComplexUnitType textUnitType = ComplexUnitType.Sp;
    float hintTextSize;
    TypefaceStyle texttypefaceStyle;
    bool isTypefaceUpdated;
    float textDefaultSize;
    bool isTextSizeUpdated;
    bool isWatermark;
    bool hideOptionalPrompt = true;
    bool isTextValidatedMask = true;
    /// <summary>
    /// Caret index waiting to be applied; OnSelectionChanged consumes it once, so a caret placed
    /// during a clear or a focus change survives the platform's own selection update.
    /// </summary>
    int? selection = null;
    bool isHint;
    char passwordChar;
    Handler? handler;
    Java.Lang.Runnable? runnable;
    /// <summary>
    /// Start index of the latest text change, used by the password-delay path to clamp CharPosition
    /// to the last character when the change began at or past the end.
    /// </summary>
    int changeStart = 0;
    bool textSetOnFocus;
    /// <summary>
    /// Full text reported by the latest TextChanged; the password-delay path reads the typed
    /// character from it at CharPosition.
    /// </summary>
    string? typedString;
    bool isbackPressed;
    bool isWrongText;
    double passwordDelayDuration = 1;
    bool enablePasswordDelay = false;
    ClearButtonVisibilityMode clearButtonVisibility;
    /// <summary>
    /// Caret index accepted by the last CursorPositionChanging event; a cancelled event moves the
    /// caret back here.
    /// </summary>
    int oldValue;
    int cursorPosition = 0;
    /// <summary>
    /// True while the CursorPosition setter requests focus, so OnFocusChanged skips its focus work
    /// for that programmatic focus.
    /// </summary>
    bool isFirstResponder;
    /// <summary>
    /// Caret limit for the CursorPosition setter: the caret after the last text change, or the
    /// length of Value after focus is lost.
    /// </summary>
    int lastCharIndex;
    bool focusChange;
    int focusCount = 0;
    string? virtualKeyBoardText;
    /// <summary>
    /// Set only while SetMaskedText rewrites the editable buffer, so the text and selection
    /// handlers ignore that rewrite.
    /// </summary>
    bool isEditableTextCleared;
    bool isChangedFromContextMenu;

    public MaskedEdit(Context context) :
        base(context)
    {
        // Must run first in every constructor, because the property setters called by
        // InitializeControl use maskHelper, which this creates.
        OnLoading();
    }

    public MaskedEdit(Context context, IAttributeSet attributeSet) :
        base(context, attributeSet)
    {
        OnLoading();
        InitializeControl(context, attributeSet, 0, 0);
    }

    public MaskedEdit(Context context, IAttributeSet attributeSet, int defaultStyle) :
        base(context, attributeSet, defaultStyle)
    {
        OnLoading();
        InitializeControl(context, attributeSet, defaultStyle, 0);
    }

    public MaskedEdit(Context context, IAttributeSet attributeSet, int defaultStyle, int defaultStyleResource) :
        base(context, attributeSet, defaultStyle, defaultStyleResource)
    {
        OnLoading();
        InitializeControl(context, attributeSet, defaultStyle, defaultStyleResource);
    }

    /// <summary>
    /// Used by the Java interop layer to wrap an existing native view; it skips OnLoading, so
    /// maskHelper stays null on this path.
    /// </summary>
    protected MaskedEdit(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public event MaskInputRejectedEventHandler? MaskInputRejected;

    public event ValueChangedEventHandler? ValueChanged;

    public event EventHandler<CursorPositionChangingEventArgs>? CursorPositionChanging;

    /// <summary>
    /// Gets or sets the value that indicates whether the password delay to be enabled.
    /// </summary>
    /// <value> That holds the value of EnablePasswordDelay. </value>
    public bool EnablePasswordDelay
    {
        get { return enablePasswordDelay; }
        set { enablePasswordDelay = value; }
    }

    /// <summary>
    /// Gets or sets the value of password delay duration. The default value is 1 second.
    /// </summary>
    /// <value> That holds the value of PasswordDelayDuration. </value>
    public double PasswordDelayDuration
    {
        get { return passwordDelayDuration; }
        set { passwordDelayDuration = value; }
    }

    /// <summary>
    /// Gets or sets the value of the cursor position.
    /// </summary>
    /// <value> That holds the value of CursorPosition. </value>
    public int CursorPosition
    {
        get { return cursorPosition; }
        // Sets the caret from code. isFirstResponder is raised around RequestFocus so focus
        // handling does not reset the caret. A value past the last character is clamped: with
        // lastCharIndex 6 and value 9 the caret goes to 6 and the stored position becomes
        // oldValue.
        set
        {
            if (cursorPosition == value)
            {
                return;
            }

            cursorPosition = value;
            isFirstResponder = true;
            RequestFocus();
            selection = null;
            if (cursorPosition >= lastCharIndex)
            {
                UpdateCursorPosition(oldValue);
                SetSelection(lastCharIndex);
            }
            else
            {
                SetSelection(cursorPosition);
            }

            isFirstResponder = false;
        }
    }

    /// <summary>
    /// Sets a value that indicates the ClearButtonVisibility option that should be used when a MaskedEdit displays the clear button.
    /// </summary>
    public ClearButtonVisibilityMode ClearButtonVisibility
    {
        get { return this.clearButtonVisibility; }
        set
        {
            this.clearButtonVisibility = value;
            AddorRemoveClearButtonToView();
        }
    }

    /// <summary>
    /// Gets or sets the password display character. The default value is '\0'.
    /// </summary>
    /// <value> That holds the value of PasswordChar. </value>
    public char PasswordChar
    {
        get { return this.passwordChar; }
        set
        {
            if (passwordChar == value)
            {
                return;
            }

            var prevPasswordChar = passwordChar;
            passwordChar = value;
            // The helper gets the old character so it can replace characters already shown with
            // it.
            maskHelper!.OnPasswordCharChanged(prevPasswordChar);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to skip the literal when modifying the assigned value based on the mask pattern. The default value is true.
    /// </summary>
    public bool SkipLiterals
    {
        get { return skipLiterals; }
        set
        {
            skipLiterals = value;
        }
    }

    public override InputTypes InputType
    {
        get
        {
            return base.InputType;
        }

        // After the base type changes, a numeric, phone or date input type with a parsed mask gets
        // a key listener. It accepts KEYS plus the prompt and literal characters, so a mask such
        // as (999) 999-9999 still lets '(' ')' and the prompt through.
        set
        {
            base.InputType = value;

            if ((this.InputType.HasFlag(InputTypes.ClassNumber) || this.InputType.HasFlag(InputTypes.ClassPhone) || this.InputType.HasFlag(InputTypes.ClassDatetime)) && MaskWrapper != null && MaskWrapper.Count > 0)
            {
                KeyListener = DigitsKeyListener.GetInstance(KEYS + GetLiteralAndPromptChars());
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Cut and Copy operations copy the masked text that includes literals and prompt characters. The default value is CutCopyMaskFormat.IncludeLiterals.
    /// </summary>
    public MaskFormat CutCopyMaskFormat
    {
        get { return cutCopyMaskFormat; }
        set { cutCopyMaskFormat = value; }
    }

    /// <summary>
    /// Gets or sets the border color shown when the validation fails.
    /// </summary>
    /// <value>The color.</value>
    public Color ErrorBorderColor
    {
        get { return errorBorderColor; }
        set { errorBorderColor = value; }
    }

    /// <summary>
    /// Gets or sets the size of the hint text used to indicate the expected input.
    /// </summary>
    /// <value>The hint TextSize</value>
    public float HintTextSize
    {
        get { return hintTextSize; }
        set
        {
            // While the hint is showing and the field is unfocused, setting IsWatermark again
            // applies the new hint size right away.
            hintTextSize = value;
            if (!isFocussed && isWatermark)
            {
                IsWatermark = true;
            }
        }
    }

    /// <summary>
    /// Gets or sets the hint Typeface .
    /// </summary>
    /// <value>The hint Typeface.</value>
    public Typeface HintTypeface
    {
        get { return hintTypeface; }
        set
        {
            hintTypeface = value;
            if (!isFocussed && isWatermark)
            {
                IsWatermark = true;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether an error has been occured in the control.
    /// </summary>
    public bool HasError
    {
        get { return hasError; }
        internal set { hasError = value; }
    }

    internal bool IsValueUpdate { get; set; }

    /// <summary>
    /// Gets or sets the defined mask.
    /// </summary>
    /// <value>The mask.</value>
    public string Mask
    {
        get { return mask; }
        set
        {
            // An empty mask clears IsMaskWrapper before the helper rebuilds its elements; the key
            // listener is rebuilt afterward so it uses the new literal characters.
            if (mask != value)
            {
                mask = value;
                if (string.IsNullOrEmpty(value))
                {
                    IsMaskWrapper = false;
                }

                maskHelper!.OnMaskChanged();
                if ((this.InputType.HasFlag(InputTypes.ClassNumber) || this.InputType.HasFlag(InputTypes.ClassPhone) || this.InputType.HasFlag(InputTypes.ClassDatetime)) && MaskWrapper != null && MaskWrapper.Count > 0)
                {
                    KeyListener = DigitsKeyListener.GetInstance(KEYS + GetLiteralAndPromptChars());
                }
            }
        }
    }

    internal bool IsMaskWrapper { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the masked format of Value. The default value is ValueMaskFormat.IncludePromptAndLiterals.
    /// </summary>
    public MaskFormat ValueMaskFormat
    {
        get { return valueMaskFormat; }
        set
        {
            if (valueMaskFormat != value)
            {
                valueMaskFormat = value;
                // Recomputes Value from the current text in the new format.
                maskHelper!.SetValueFromText();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the masking type. The default value is MaskType.Standard.
    /// </summary>
    public MaskType MaskType
    {
        get
        {
            return maskType;
        }

        set
        {
            if (maskType != value)
            {
                maskType = value;
                // The helper rebuilds the mask and text for the new type.
                maskHelper!.OnMaskTypeChanged();
            }
        }
    }

    internal bool IsValueSetBeforeMask { get; set; } = false;

    /// <summary>
    /// Gets or sets the Culture information. The default value is CurrentCulture.
    /// </summary>
    public CultureInfo Culture
    {
        get
        {
            return culture;
        }

        set
        {
            if (culture != value)
            {
                var prevCulture = culture;
                culture = value;
                // The previous culture goes to the helper so culture-dependent characters in the
                // current text can be mapped to the new culture.
                maskHelper!.OnCultureChanged(prevCulture);
            }
        }
    }

    /// <summary>
    /// Gets or sets the border color.
    /// </summary>
    /// <value>The color.</value>
    public Color BorderColor
    {
        get { return borderColor; }
        set
        {
            if (borderColor != value)
            {
                // Marks the border as custom, so validation that clears the error tint puts this
                // color back instead of leaving the background untinted.
                isCustomBorder = true;
                borderColor = value;
                OnBorderColorChanged(BorderColor);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value of the Prompt character. The default value is '_'
    /// </summary>
    public char PromptChar
    {
        get
        {
            return promptChar;
        }

        set
        {
            if (promptChar != value)
            {
                var prevPromptChar = promptChar;
                promptChar = value;
                // The helper replaces the old prompt character in the text; the key listener is
                // then rebuilt so the new prompt can be typed on numeric keyboards.
                maskHelper!.OnPromptCharChanged(prevPromptChar);
                if ((this.InputType.HasFlag(InputTypes.ClassNumber) || this.InputType.HasFlag(InputTypes.ClassPhone) || this.InputType.HasFlag(InputTypes.ClassDatetime)) && MaskWrapper != null && MaskWrapper.Count > 0)
                {
                    KeyListener = DigitsKeyListener.GetInstance(KEYS + GetLiteralAndPromptChars());
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets a value which indicates to hide the prompt character which is not filled with
    /// the valid character. Only the mask element position which have been edited successfully will be displayed.
    /// </summary>
    public bool HidePromptOnLeave
    {
        get { return hidePromptOnLeave; }
        set
        {
            if (hidePromptOnLeave != value)
            {
                hidePromptOnLeave = value;
                // The helper applies the new setting to the prompts now shown.
                maskHelper!.OnHidePromptOnLeave();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the input validation behavior. The default value is InputValidationMode.LostFocus.
    /// </summary>
    public InputValidationMode ValidationMode
    {
        get { return validationMode; }
        set { validationMode = value; }
    }

    /// <summary>
    /// Gets the current value as text with mask and literal characters.
    /// </summary>
    public string? Value
    {
        get
        {
            return valueText;
        }

        // Passing true rebuilds the displayed text from the value and raises ValueChanged. Without
        // a mask, an unfocused field puts the caret back at the start.
        set
        {
            UpdateValue(value!, true);
            if (!isFocussed && string.IsNullOrEmpty(Mask))
            {
                SetSelection(0);
            }
        }
    }

    /// <inheritdoc/>
    public override Typeface? Typeface
    {
        get
        {
            return base.Typeface;
        }

        // A typeface set while the hint is not being applied is saved as the text typeface, so
        // removing the hint restores it.
        set
        {
            base.Typeface = value;
            if (!isHint && value != null)
            {
                this.textTypeface = value;
                this.texttypefaceStyle = textTypeface.Style;
                isTypefaceUpdated = true;
            }
        }
    }

    internal int ExactCursorPosition { get; set; }

    internal bool IsFocussed { get { return isFocussed; } set { isFocussed = value; } }

    internal bool IsClearButtonPressed { get { return isClearButtonPressed; } set { isClearButtonPressed = value; } }

    internal int CharPosition { get { return charPosition; } set { charPosition = value; } }

    int charPosition;

    internal string OriginalPasswordValue { get; set; } = string.Empty;

    internal Color FocusedBorderColor { get { return focusedBorderColor; } set { if (focusedBorderColor != value) { focusedBorderColor = value; } } }

    /// <summary>
    /// Swaps between hint styling and text styling. isHint stays set during the swap so the
    /// overridden SetTextSize and SetTypeface do not save hint values as text values. On the first
    /// switch to the hint, the current size is converted from pixels to sp: 42 px at a scaled
    /// density of 3 becomes 14 sp.
    /// </summary>
    internal bool IsWatermark
    {
        get
        {
            return this.isWatermark;
        }

        set
        {
            isHint = true;
            if (value)
            {
                if (!isWatermark)
                {
                    if (!isTypefaceUpdated)
                    {
                        textTypeface = Typeface!;
                    }

                    if (!isTextSizeUpdated)
                    {
                        textDefaultSize = TextSize / Context!.Resources!.DisplayMetrics!.ScaledDensity;
                    }
                }

                isWatermark = true;
                SetTextSize(ComplexUnitType.Sp, hintTextSize);
                SetTypeface(hintTypeface, hintTypeface.Style);
            }
            else
            {
                isWatermark = false;
                SetTextSize(textUnitType, textDefaultSize);
                SetTypeface(textTypeface, texttypefaceStyle);
            }

            isHint = false;
        }
    }

    internal string MaskedText
    {
        get
        {
            return this.maskedText;
        }

        // Stores the masked text and writes it to the view only when it differs, then shows the
        // hint when an unfocused field is empty and removes it once text appears.
        set
        {
            maskedText = value;
            if (this.Text != value)
            {
                // Password delay applies only to a validated character the user typed. It is
                // skipped for clearing, backspace, the prompt layout written on focus, rejected
                // input and programmatic writes with no typed text.
                if (EnablePasswordDelay && PasswordChar != 0 && !string.IsNullOrEmpty(value) && !isClearButtonPressed && !isbackPressed && !textSetOnFocus && isTextValidatedMask && !isWrongText && !string.IsNullOrEmpty(typedString))
                {
                    var typedText = value!;
                    if (changeStart >= typedText.Length)
                    {
                        CharPosition = typedText.Length - 1;
                    }

                    // The callback still pending for the previous character is cancelled first.
                    if (handler != null)
                    {
                        handler.RemoveCallbacks(runnable);
                        handler = null;
                    }

                    // Runs after the delay: it replaces the character at CharPosition with
                    // PasswordChar, writes the text and puts the caret after it. IsRendered stays
                    // set so TextChanged ignores this write.
                    runnable = new Java.Lang.Runnable(() =>
                    {
                        this.IsRendered = true;
                        if (CharPosition <= (maskedText.Length - 1) && maskedText[CharPosition] != PasswordChar)
                        {
                            var result = maskedText.Remove(CharPosition, 1).Insert(CharPosition, PasswordChar.ToString());
                            this.maskedText = result;
                            SetMaskedText(result);
                        }
                        else
                        {
                            SetMaskedText(maskedText);
                        }

                        if (CharPosition < maskedText.Length)
                        {
                            this.SetSelection(CharPosition + 1);
                        }

                        this.IsRendered = false;
                    });
                    if (handler == null)
                    {
                        // A new Handler is made for each typed character. The view then briefly
                        // shows the real character from typedString at CharPosition while every
                        // other position keeps its masked form.
                        handler = new Handler();
                        IsRendered = true;
                        if (typedText.Length > CharPosition)
                        {
                            typedText = typedText.Remove(CharPosition, 1);
                        }

                        this.Text = typedText.Insert(CharPosition, typedString[CharPosition].ToString());
                        if (CharPosition < maskedText.Length)
                        {
                            this.SetSelection(CharPosition + 1);
                        }
                    }

                    this.IsRendered = false;
                    // The delay in seconds is scaled to milliseconds before the cast to long.
                    handler.PostDelayed(runnable!, (long)(1000 * PasswordDelayDuration));
                }
                else
                {
                    SetMaskedText(value);
                }
            }

            if (!isFocussed && maskedText.Length == 0)
            {
                IsWatermark = true;
            }
            else if (isWatermark && maskedText.Length != 0)
            {
                IsWatermark = false;
            }
        }
    }

    internal ObservableCollection<MaskProperties>? MaskWrapper
    {
        get { return maskWrapper; }
        set { maskWrapper = value; }
    }

    internal string DisplayText { get { return displayText; } set { displayText = value; } }

    internal bool IsRendered { get { return isRendered; } set { isRendered = value; } }

    internal string PreviousText
    {
        get { return prevText; }
        set { prevText = value; }
    }

    internal bool HideOptionalPrompt
    {
        get { return hideOptionalPrompt; }
        set { hideOptionalPrompt = value; }
    }

    internal bool IsNavigationClicked { get; set; }

    /// <summary>
    /// Records sizes that do not come from hint styling as the text size. While the unfocused field
    /// shows the hint, the hint size is applied again so the display does not change.
    /// </summary>
    public override void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
    {
        base.SetTextSize(unit, size);
        if (!isHint)
        {
            textDefaultSize = size;
            textUnitType = unit;
            isTextSizeUpdated = true;
        }

        if (!isFocussed && isWatermark)
        {
            base.SetTextSize(ComplexUnitType.Sp, hintTextSize);
        }
    }

    /// <summary>
    /// Same rule as SetTextSize: a typeface that does not come from hint styling is saved, and the
    /// hint typeface is applied again while the hint shows.
    /// </summary>
    public override void SetTypeface(Typeface? tf, [GeneratedEnum] TypefaceStyle style)
    {
        base.SetTypeface(tf, style);
        if (!isHint)
        {
            textTypeface = tf!;
            texttypefaceStyle = style;
            isTypefaceUpdated = true;
        }

        if (!isFocussed && isWatermark)
        {
            base.SetTypeface(hintTypeface, hintTypeface.Style);
        }
    }

    /// <summary>
    /// Handles context-menu actions by id. Ids other than Paste go to the base handler when
    /// CutCopyMaskFormat is IncludePromptAndLiterals, and SelectAll always does. The other ids are
    /// handled below with the clipboard.
    /// </summary>
    public override bool OnTextContextMenuItem(int id)
    {
        var start = this.SelectionStart;
        var end = this.SelectionEnd;
        bool selectedMenuItem = false;
        if (CutCopyMaskFormat == MaskFormat.IncludePromptAndLiterals && id != Android.Resource.Id.Paste || id == Android.Resource.Id.SelectAll)
        {
            return base.OnTextContextMenuItem(id);
        }
        var clipboard = (Android.Content.ClipboardManager?)Context!.GetSystemService(Context.ClipboardService);
        switch (id)
        {
            case Android.Resource.Id.Cut:
            case Android.Resource.Id.Copy:
                // The helper's formatted content is computed before the base handler runs and may
                // change the text and selection. When a mask exists, that content then replaces
                // what the base handler put on the clipboard.
                string copiedContent = maskHelper!.OnCutCopy(start, end);
                selectedMenuItem = base.OnTextContextMenuItem(id);
                if (!string.IsNullOrEmpty(Mask))
                {
                    clipboard!.Text = copiedContent;
                }

                break;
            case Android.Resource.Id.Paste:
                if (clipboard != null && !string.IsNullOrEmpty(clipboard.Text))
                {
                    if (!string.IsNullOrEmpty(Mask))
                    {
                        string prevText = MaskedText;
                        // isChangedFromContextMenu stops UpdateValue during the paste itself.
                        // Value is updated once afterward, and only if the text differs from both
                        // the pre-paste text and prevMask.
                        isChangedFromContextMenu = true;
                        DisplayPasteText(clipboard.Text);
                        isChangedFromContextMenu = false;
                        if (MaskedText != prevMask && prevText != MaskedText)
                        {
                            UpdateValue(MaskedText, false);
                        }
                    }
                    else
                    {
                        base.OnTextContextMenuItem(id);
                    }
                }

                break;
        }

        return selectedMenuItem;
    }

    /// <summary>
    /// A finger lifted inside the compound padding on the end side (right in LTR, left in RTL)
    /// clears the field; any other tap lets the helper place the caret. The event always goes on to
    /// OnTouchEvent.
    /// </summary>
    public bool OnTouch(View? view, MotionEvent? e)
    {
        if (e!.Action == MotionEventActions.Up)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // GetX is relative to the view, so Left is added to compare it with the view's
                // Right and Left edges.
                int touchPosition = (int)e.GetX() + Left;

                if ((touchPosition >= Right - this.CompoundPaddingRight && this.LayoutDirection == LayoutDirection.Ltr) || (touchPosition <= Left + this.CompoundPaddingLeft && this.LayoutDirection == LayoutDirection.Rtl))
                {
                    if (MaskType == MaskType.Regex)
                    {
                        // Clearing runs with isClearButtonPressed set so the backspaces do not
                        // raise cursor events. isTextCleared is set during the forced selection
                        // update so OnSelectionChanged still reports the caret moving to the first
                        // prompt.
                        isClearButtonPressed = true;
                        ClearMaskTextValue();
                        isClearButtonPressed = false;
                        isTextCleared = true;
                        OnSelectionChanged(this.SelectionStart, this.SelectionStart);
                        isTextCleared = false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Mask) && MaskedText?.Length >= 0)
                        {
                            isClearButtonPressed = true;
                            ClearMaskTextValue();
                            isClearButtonPressed = false;
                            isTextCleared = true;
                            OnSelectionChanged(this.SelectionStart, this.SelectionStart);
                            isTextCleared = false;
                            selection = this.SelectionStart;
                        }
                        else if (string.IsNullOrEmpty(Mask) && Text?.Length >= 0)
                        {
                            // Without a mask the whole text is simply emptied.
                            this.Text = string.Empty;
                            RemoveClearButtonFromView();
                        }
                    }

                    // Removes the error or custom-border tint from the background.
                    drawable.ClearColorFilter();
                }
                else
                {
                    maskHelper!.UpdateCursorPositionOnFocus();
                }
            }
        }

        return OnTouchEvent(e);
    }

    /// <summary>
    /// Sets IsNavigationClicked so OnFocusChanged knows whether to keep the keyboard open when
    /// focus leaves. Next moves focus only to a following text editor. Done, Go, Search and Send
    /// hide the keyboard.
    /// </summary>
    public override void OnEditorAction(ImeAction actionCode)
    {
        if (actionCode == ImeAction.Next)
        {
            var nextView = this.FocusSearch(FocusSearchDirection.Forward);
            if (nextView != null)
            {
                if (!nextView.OnCheckIsTextEditor())
                {
                    IsNavigationClicked = false;
                }
                else
                {
                    IsNavigationClicked = true;
                    nextView.RequestFocus();
                }
            }
            else
            {
                IsNavigationClicked = false;
            }
        }

        if (actionCode == ImeAction.Previous)
        {
            IsNavigationClicked = true;
        }

        if (actionCode == ImeAction.Done || actionCode == ImeAction.Go || actionCode == ImeAction.Search || actionCode == ImeAction.Send)
        {
            InputMethodManager? inputManager = (InputMethodManager?)Context!.GetSystemService(Context.InputMethodService);
            IsNavigationClicked = false;
            if (inputManager != null)
            {
                inputManager.HideSoftInputFromWindow(WindowToken, 0);
            }
        }

        base.OnEditorAction(actionCode);
    }

    internal void OnCursorPositionChanging(CursorPositionChangingEventArgs args)
    {
        if (CursorPositionChanging == null)
        {
            return;
        }

        CursorPositionChanging.Invoke(this, args);
    }

    /// <summary>
    /// A focused field uses the focus color and an unfocused one the normal border color.
    /// </summary>
    internal void ChangeBorderColor()
    {
        if (this.HasFocus)
        {
            OnBorderColorChanged(FocusedBorderColor);
        }
        else
        {
            OnBorderColorChanged(BorderColor);
        }
    }

    internal void UpdateCursorPosition(int index)
    {
        cursorPosition = index;
    }

    /// <summary>
    /// Runs only when the value really changes and no context-menu paste is in progress. A call
    /// from the Value setter also rebuilds the text. ValueChanged is held back while
    /// IsValueSetBeforeMask is set.
    /// </summary>
    internal void UpdateValue(string value, bool isNeedToUpdateText)
    {
        if (valueText != value && !isChangedFromContextMenu)
        {
            valueText = value;
            if (isNeedToUpdateText)
            {
                OnValueChanged();
            }

            if (ValueChanged is not null && !IsValueSetBeforeMask)
            {
                ValueChanged.Invoke(this, new ValueChangedEventArgs(value));
            }
        }
    }

    /// <summary>
    /// Resets caret bookkeeping, empties the text and mask elements while the native handle exists,
    /// then removes and disposes any pending password-delay callback and its handler.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(true);
        oldValue = 0;
        ExactCursorPosition = 0;
        if (Handle != IntPtr.Zero)
        {
            Text = string.Empty;
            Background = null;
            MaskWrapper!.Clear();
        }

        if (handler == null)
        {
            return;
        }

        handler.RemoveCallbacks(runnable!);
        handler.Dispose();
        runnable!.Dispose();
        handler = null;
    }

    /// <summary>
    /// Subscribes the handlers only when isLoaded is clear. OnLoading sets it after subscribing the
    /// three handlers, and detaching clears it, so a later attach subscribes again without
    /// duplicates.
    /// </summary>
    protected override void OnAttachedToWindow()
    {
        base.OnAttachedToWindow();
        if (isLoaded)
        {
            return;
        }

        TextChanged += MaskedEdit_TextChanged;
        BeforeTextChanged += MaskedEditText_BeforeTextChanged;
        KeyPress += MaskedEditText_KeyPress;
    }

    protected override void OnDetachedFromWindow()
    {
        base.OnDetachedFromWindow();
        TextChanged -= MaskedEdit_TextChanged;
        BeforeTextChanged -= MaskedEditText_BeforeTextChanged;
        KeyPress -= MaskedEditText_KeyPress;
        isLoaded = false;
    }

    /// <summary>
    /// Does nothing while the CursorPosition setter requests focus. Otherwise, gaining focus shows
    /// the prompt layout and may select the entered text; losing focus clears an unfilled layout,
    /// validates and updates Value in LostFocus mode, and hides prompts.
    /// </summary>
    protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect? previouslyFocusedRect)
    {
        if (!isFirstResponder)
        {
            if (focusedBorderColor != Color.Black)
            {
                ChangeBorderColor();

            }

            focusChange = false;
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            selection = null;
            window = Context is Activity ? (Context as Activity)!.Window : null;
            inputManager = Context is Activity ? (InputMethodManager?)(Context as Activity)!.GetSystemService(Context.InputMethodService) : null;
            if (gainFocus)
            {
                if (window != null)
                {
                    // The keyboard is forced open only on older platforms or when hint and text
                    // styling differ.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop || (hintTextSize != textDefaultSize) || textTypeface != Typeface.Default || hintTypeface != Typeface.Default)
                    {
                        window.SetSoftInputMode(SoftInput.StateVisible);
                        inputManager!.ShowSoftInput(this, ShowFlags.Implicit);
                    }
                }

                isFocussed = true;
                if (!string.IsNullOrEmpty(Mask) && !string.IsNullOrEmpty(MaskedText) && HidePromptOnLeave)
                {
                    maskHelper!.ModifyPromptOnFocus(false);
                }

                if (!string.IsNullOrEmpty(Mask) && MaskedText != null && MaskedText.Length == 0)
                {
                    // textSetOnFocus tells the password-delay path that this write is not typing.
                    // The caret then goes to the first editable prompt, and its index is stored
                    // for OnSelectionChanged.
                    this.textSetOnFocus = true;
                    MaskedText = displayText;
                    SetSelection(0);
                    IsMaskWrapper = true;
                    maskHelper!.MoveToPrompt(0);
                    selection = this.SelectionStart;
                }

                // When focus arrives with a selection, the selection is narrowed to the start of
                // the text through the last entered character.
                if (!string.IsNullOrEmpty(Mask) && MaskedText != null && MaskedText.Length > 0 && this.HasSelection)
                {
                    int index = -1;
                    if (MaskType == MaskType.Regex)
                    {
                        foreach (var c in Text!)
                        {
                            if (c == PromptChar)
                            {
                                break;
                            }

                            // For a regex mask, index becomes the last occurrence of each
                            // character before the first prompt character.
                            index = Text.LastIndexOf(c);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Text!.Length; i++)
                        {
                            // For other masks, every position that differs from the empty layout
                            // marks entered text: "(12_)" against "(___)" gives index 2, so
                            // characters 0 to 2 are selected.
                            if (Text[i] != DisplayText[i])
                            {
                                index = Text.LastIndexOf(Text[i]);
                            }
                        }
                    }

                    if (Text != DisplayText)
                    {
                        this.SetSelection(0, index + 1);
                    }
                }

                if (ValidationMode == InputValidationMode.KeyPress)
                {
                    HasError = maskHelper!.ValidateText();
                    if (HasError)
                    {
                        drawable.SetColorFilter(ErrorBorderColor, PorterDuff.Mode.SrcAtop);
                    }
                    else
                    {
                        drawable.ClearColorFilter();
                        if (isCustomBorder)
                        {
                            drawable.SetColorFilter(BorderColor, PorterDuff.Mode.SrcAtop);
                        }
                    }
                }

                AddorRemoveClearButtonToView();
            }
            else
            {
                if (window != null)
                {
                    // With Next as the IME action, the keyboard stays open on older platforms or
                    // with different hint and text sizes. Otherwise it is hidden unless an editor
                    // action moved focus.
                    if (ImeOptions == ImeAction.Next && (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop || (hintTextSize != textDefaultSize)))
                    {
                        inputManager!.ShowSoftInput(this, ShowFlags.Implicit);
                    }
                    else if (!IsNavigationClicked)
                    {
                        window.SetSoftInputMode(SoftInput.StateHidden);
                        inputManager!.HideSoftInputFromWindow(WindowToken, 0);
                    }
                }

                isFocussed = false;
                if (!string.IsNullOrEmpty(Mask))
                {
                    // A text that equals the empty prompt layout counts as no input, so it is
                    // cleared and the hint can show.
                    if (MaskedText.Equals(displayText))
                    {
                        MaskedText = string.Empty;
                    }

                    if (ValidationMode == InputValidationMode.LostFocus)
                    {
                        HasError = maskHelper!.ValidateText();
                        if (HasError)
                        {
                            drawable.SetColorFilter(ErrorBorderColor, PorterDuff.Mode.SrcAtop);
                        }
                        else
                        {
                            drawable.ClearColorFilter();
                            if (isCustomBorder)
                            {
                                drawable.SetColorFilter(BorderColor, PorterDuff.Mode.SrcAtop);
                            }
                        }

                        maskHelper!.SetValueFromText();
                    }

                    if (!string.IsNullOrEmpty(Mask) && !string.IsNullOrEmpty(MaskedText) && HidePromptOnLeave)
                    {
                        // Hiding prompts runs after validation and value update, so both see the
                        // full prompt layout.
                        maskHelper!.ModifyPromptOnFocus(true);
                    }
                }
                else if (ValidationMode == InputValidationMode.LostFocus)
                {
                    maskHelper!.SetValueFromText();
                }

                // Compound drawables are kept while an error is shown, since the error indicator
                // uses them.
                if (Error == null)
                {
                    SetCompoundDrawables(null, null, null, null);
                }
            }

            focusCount = focusCount + 1;
        }

        if (!gainFocus)
        {
            // Runs even when the focus work above was skipped. It sets the caret limit used by the
            // CursorPosition setter.
            lastCharIndex = Value != null ? Value.Length : 0;
            isFirstResponder = false;
        }
    }

    /// <summary>
    /// Keeps the caret at sensible prompt positions after a value update, applies a pending caret,
    /// and raises CursorPositionChanging. A cancelled event moves the caret back to the last
    /// accepted index.
    /// </summary>
    protected override void OnSelectionChanged(int selStart, int selEnd)
    {
        if (selStart != ExactCursorPosition && !isClearButtonPressed && IsValueUpdate)
        {
            if (maskedText.Length > 0 && !string.IsNullOrEmpty(Mask) && selStart > 0)
            {
                // Character just before the new caret; a prompt character there means the caret
                // moved past unfilled positions.
                var maskChar = maskedText[selStart - 1];
                if (maskedText.Length == selStart || selStart > ExactCursorPosition)
                {
                    if (maskChar == PromptChar)
                    {
                        if (ExactCursorPosition <= selStart && ExactCursorPosition != 0)
                        {
                            if (mask.Contains(promptChar.ToString()))
                            {
                                SetSelection(selStart);
                            }
                            else
                            {
                                SetSelection(ExactCursorPosition);
                            }
                        }

                        // In an empty layout with no accepted caret, a caret placed at the very
                        // end goes back to the start.
                        if (ExactCursorPosition == 0 && Text == DisplayText)
                        {
                            if (selStart == Text.Length)
                            {
                                SetSelection(ExactCursorPosition);
                            }
                            else
                            {
                                SetSelection(selStart);
                            }
                        }

                        return;
                    }
                    else
                    {
                        if (ExactCursorPosition == 0 && Text == DisplayText)
                        {
                            if (selStart == Text.Length)
                            {
                                SetSelection(ExactCursorPosition);
                            }
                            else
                            {
                                SetSelection(selStart);
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(Mask) && cursorPosition == 0 && ExactCursorPosition == 0)
            {
                return;
            }
        }

        if (selection.HasValue)
        {
            var selectionStart = selection.Value;
            selection = null;
            if (selectionStart < Text!.Length)
            {
                // SetSelection calls this method again, and that inner call raises the event.
                // focusChange is set afterward so this outer call does not raise it a second time,
                // unless text was just cleared.
                focusChange = false;
                SetSelection(selectionStart);
                focusChange = true;
                if (isTextCleared)
                {
                    focusChange = false;
                }
            }
        }

        // The event is raised only after a value update in which the mask elements match the mask
        // length or the mask is a regex, or while the mask layout is active. It is not raised
        // during programmatic rewrites, pending-caret restores or clearing.
        if (!isEditableTextCleared && Mask != null && ((IsValueUpdate && (MaskWrapper!.Count == Mask.Length || MaskType == MaskType.Regex)) || IsMaskWrapper) && !focusChange && !isClearButtonPressed)
        {
            CursorPositionChangingEventArgs args = new CursorPositionChangingEventArgs();
            args.CurrentValue = selStart;
            args.LastValue = oldValue;
            if (args.CurrentValue != args.LastValue)
            {
                // The caret position is stored before handlers run, and a cancelled event
                // overwrites it again below.
                UpdateCursorPosition(selStart);
                ExactCursorPosition = selStart;
                OnCursorPositionChanging(args);
            }

            if (args.Cancel)
            {
                string text = this.EditableText.ToString();
                if (string.IsNullOrEmpty(text))
                {
                    SetSelection(0);
                    UpdateCursorPosition(0);
                    ExactCursorPosition = 0;
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    SetSelection(oldValue);
                    UpdateCursorPosition(oldValue);
                    ExactCursorPosition = oldValue;
                }
            }
            else
            {
                oldValue = selStart;
            }
        }

        focusChange = false;
    }

    void OnLoading()
    {
        // The touch listener is this view, so OnTouch handles the clearing taps.
        this.SetOnTouchListener(this);
        TextChanged += MaskedEdit_TextChanged;
        BeforeTextChanged += MaskedEditText_BeforeTextChanged;
        KeyPress += MaskedEditText_KeyPress;
        maskHelper = new MaskHelper(this);
        if (Typeface != null)
        {
            hintTypeface = Typeface.Create(Typeface, Typeface.Style);
        }

        isTypefaceUpdated = false;
        // TextSize is in pixels; dividing by the scaled density gives sp, which both the text size
        // and the starting hint size use.
        textDefaultSize = TextSize / Context!.Resources!.DisplayMetrics!.ScaledDensity;
        hintTextSize = TextSize / Context!.Resources!.DisplayMetrics!.ScaledDensity;
        if (maskWrapper == null)
        {
            maskWrapper = new ObservableCollection<MaskProperties>();
        }

        OriginalPasswordValue = string.Empty;
        isLoaded = true;
        drawable = this.Background;
        if (InputType == (InputTypes.ClassText | InputTypes.TextFlagMultiLine))
        {
            InputType = InputTypes.TextVariationPassword;
        }

        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
        {
            Background = drawable;
        }

        ImeOptions = ImeAction.Done;
    }

    void InitializeControl(Context context, IAttributeSet attributeSet, int defaultStyle, int defaultStyleResource)
    {
        // Attributes are applied in a fixed order: the mask first, so PromptChar, the formats and
        // Value are read against the parsed mask, and Value near the end. The array is recycled
        // when done.
        TypedArray options = context.Theme.ObtainStyledAttributes(attributeSet, Resource.Styleable.MaskedEdit, defaultStyle, defaultStyleResource);
        Mask = options.GetString(Resource.Styleable.MaskedEdit_mask);
        var prompt = options.GetString(Resource.Styleable.MaskedEdit_promptChar);
        // A prompt attribute longer than one character is ignored and the default prompt is kept.
        if (!string.IsNullOrEmpty(prompt) && prompt.Length == 1)
        {
            PromptChar = prompt[0];
        }

        HintTextSize = options.GetFloat(Resource.Styleable.MaskedEdit_hintTextSize, hintTextSize);
        HidePromptOnLeave = options.GetBoolean(Resource.Styleable.MaskedEdit_hidePromptOnLeave, hidePromptOnLeave);
        MaskType = (MaskType)options.GetInt(Resource.Styleable.MaskedEdit_maskType, (int)maskType);
        ValidationMode = (InputValidationMode)options.GetInt(Resource.Styleable.MaskedEdit_validationMode, (int)validationMode);
        ValueMaskFormat = (MaskFormat)options.GetInt(Resource.Styleable.MaskedEdit_valueMaskFormat, (int)valueMaskFormat);
        cutCopyMaskFormat = (MaskFormat)options.GetInt(Resource.Styleable.MaskedEdit_cutCopyMaskFormat, (int)cutCopyMaskFormat);
        BorderColor = options.GetColor(Resource.Styleable.MaskedEdit_borderColor, (int)this.borderColor);
        ErrorBorderColor = options.GetColor(Resource.Styleable.MaskedEdit_errorBorderColor, (int)errorBorderColor);
        FindTypefaceForHint(options.GetInt(Resource.Styleable.MaskedEdit_hintTypeface, 0));
        if (!string.IsNullOrEmpty(options.GetString(Resource.Styleable.MaskedEdit_culture)))
        {
            try
            {
                Culture = new CultureInfo(options.GetString(Resource.Styleable.MaskedEdit_culture)!);
            }
            catch
            {
                Culture = CultureInfo.CurrentCulture;
            }
        }

        Value = options.GetString(Resource.Styleable.MaskedEdit_value);
        skipLiterals = options.GetBoolean(Resource.Styleable.MaskedEdit_skipLiterals, skipLiterals);
        options.Recycle();
    }

    /// <summary>
    /// Maps the hint-typeface attribute to a built-in font. The default attribute value 0 selects
    /// monospace, and values outside 0 to 3 leave the hint typeface unchanged.
    /// </summary>
    void FindTypefaceForHint(int fontIndex)
    {
        switch (fontIndex)
        {
            case 0:
                HintTypeface = Typeface.Monospace!;
                break;
            case 1:
                HintTypeface = Typeface.Default;
                break;
            case 2:
                HintTypeface = Typeface.SansSerif;
                break;
            case 3:
                HintTypeface = Typeface.Serif;
                break;
        }
    }

    /// <summary>
    /// Empties the mask by backspacing from the last position down. With a 5-character MaskedText
    /// it calls BackSpace(5,4), (4,3) and so on down to (0,-1). Text of one character or none skips
    /// the loop. The caret then goes back to the first prompt.
    /// </summary>
    void ClearMaskTextValue()
    {
        var len = MaskedText.Length - 1;
        if (len > 0)
        {
            for (int i = len; i >= -1; i--)
            {
                maskHelper!.BackSpace(i + 1, i);
            }
        }

        RemoveClearButtonFromView();
    }

    /// <summary>
    /// A color with zero alpha removes the background. Otherwise the background is tinted with
    /// SrcAtop, so its shape stays and only its color changes.
    /// </summary>
    void OnBorderColorChanged(Color borderColor)
    {
        Drawable? drawable = Background;
        if (Background == null)
        {
            return;
        }

        if (borderColor.A == 0)
        {
            Background = null;
            return;
        }

        drawable.SetColorFilter(borderColor, PorterDuff.Mode.SrcAtop);
        this.Background = drawable;
    }

    /// <summary>
    /// Rebuilds the text from Value. It starts from the empty prompt layout and lets the helper
    /// place the value characters and apply hidden prompts. IsRendered stays set throughout so
    /// TextChanged ignores these writes.
    /// </summary>
    void OnValueChanged()
    {
        this.IsRendered = true;
        this.CharPosition = displayText.Length - 1;
        MaskedText = displayText;
        typedString = Value;
        maskHelper!.ResetMaskProperties();
        maskHelper.SetTextFromValue();
        maskHelper.OnHidePromptOnLeave();
        IsRendered = false;
        lastCharIndex = this.SelectionStart;
        IsValueUpdate = true;
    }

    /// <summary>
    /// Deletes the character at caretIndex and returns the index the caller loops on next. Regex
    /// deletion may also move caretEnd. Mask types other than standard and regex return 0.
    /// </summary>
    int Delete(int caretIndex, ref int caretEnd)
    {
        if (MaskType == MaskType.Standard)
        {
            return maskHelper!.TextDelete(caretIndex);
        }
        else if (MaskType == MaskType.Regex)
        {
            return maskHelper!.RegExDelete(caretIndex, ref caretEnd);
        }

        return 0;
    }

    /// <summary>
    /// Sorts a keyboard change by its counts. A net gain of one character is one typed character to
    /// check against the mask; a net loss is a delete or backspace; a gain of more than one is a
    /// paste. Password text without a mask and with equal counts is handled as a replacement.
    /// </summary>
    void UpdateTextChanged(string typedText, int beforeCount, int afterCount, int startIndex)
    {
        lastCharIndex = this.SelectionStart;
        virtualKeyBoardText = typedText;
        if ((afterCount == 1 && beforeCount == 0) || ((afterCount - beforeCount) == 1))
        {
            if (typedText != displayText && !isRendered && this.SelectionStart > 0)
            {
                var typedChar = new char();
                if (startIndex > 0)
                {
                    // A keyboard that replaces a composing word reports more than one character.
                    // With start 3, before 2 and after 3, the new character is at offset 2 after
                    // the start, which is position 5 of the text.
                    int index = afterCount > 1 ? beforeCount : 0;
                    var text = typedText.Remove(0, startIndex);
                    typedChar = text[index];
                }
                else if (startIndex == 0)
                {
                    typedChar = typedText.Substring(this.SelectionStart - 1, 1)[0];
                }

                // The caret is moved back over the typed character so the helper inserts it at its
                // mask position.
                var cursorPosition = this.SelectionStart - 1;
                SetSelection(cursorPosition);
                bool result = this.CheckTextWithExpression(typedChar);
                if (!result)
                {
                    // The rejection event is raised only when the helper left the caret where it
                    // was.
                    if (cursorPosition == this.SelectionStart)
                    {
                        this.OnMaskInputRejected(this.SelectionStart, typedChar);
                    }

                    isRendered = true;
                    int selStart = this.SelectionStart;
                    // Restores the text from before the change; isRendered hides this write from
                    // TextChanged.
                    MaskedText = prevText!;
                    if (cursorPosition != selStart && selStart < Text!.Length)
                    {
                        SetSelection(selStart);
                    }
                    else if (cursorPosition < Text!.Length)
                    {
                        SetSelection(cursorPosition);
                    }
                    else
                    {
                        SetSelection(Text.Length);
                    }

                    isRendered = false;
                    return;
                }
                else
                {
                    OnSelectionChanged(this.SelectionStart, this.SelectionStart);
                }
            }
            else if (afterCount == 1 && beforeCount == 0 && startIndex >= 0 && this.SelectionStart == 0 && !isClearButtonPressed && !IsValueUpdate)
            {
                UpdateTextChanged(beforeCount, afterCount);
            }
        }

        if ((beforeCount > afterCount || (beforeCount - afterCount) == 1) && !isRendered)
        {
            UpdateTextChanged(beforeCount, afterCount);
        }
        else if (beforeCount < afterCount && (afterCount - beforeCount) > 1 && typedText != displayText && !isRendered && !isClearButtonPressed)
        {
            if (beforeCount == 0 && ((!string.IsNullOrEmpty(Mask) && MaskedText.Length > 0) || (string.IsNullOrEmpty(Mask) && PasswordChar != '\0')))
            {
                if (!string.IsNullOrEmpty(Mask) && MaskedText.Length > 0)
                {
                    // When the keyboard text still contains the current masked text, that text is
                    // removed so only the inserted characters are pasted: "(___)123" with "(___)"
                    // becomes "123".
                    var text = virtualKeyBoardText!.Contains(MaskedText) ? virtualKeyBoardText!.Replace(MaskedText, string.Empty) : virtualKeyBoardText;
                    DisplayPasteText(text!);
                }
                else if (string.IsNullOrEmpty(Mask) && PasswordChar != '\0')
                {
                    DisplayPasteText(virtualKeyBoardText!);
                }
            }
            else
            {
                if (afterCount > 0)
                {
                    DisplayPasteText(virtualKeyBoardText!);
                }
                else
                {
                    isRendered = true;
                    isWrongText = true;
                    MaskedText = prevText!;
                    isWrongText = false;
                    if (Text!.Length >= startIndex)
                    {
                        SetSelection(startIndex);
                    }
                }
            }

            isRendered = false;
        }
        else if (string.IsNullOrEmpty(Mask) && PasswordChar != '\0' && (beforeCount - afterCount) == 0)
        {
            DisplayPasteText(virtualKeyBoardText!);
            maskHelper!.SetValueFromText();
        }
    }

    /// <summary>
    /// Pastes characters into the mask one by one, starting from a cleared mask, and stops at the
    /// first rejected character, raising the rejection event. A phone-numeric input uses digit
    /// extraction instead. Without a mask, password text is rebuilt by InsertString. The caret then
    /// moves to the next prompt.
    /// </summary>
    void DisplayPasteText(string clipboardText)
    {
        if (!string.IsNullOrEmpty(Mask))
        {
            if (ControlInputType == SolmeTix.InputType.PhoneNumeric)
            {
                SmartPhonePaste(clipboardText);
            }
            else
            {
                isClearButtonPressed = true;
                ClearMaskTextValue();
                isClearButtonPressed = false;
                for (int i = 0; i < clipboardText.Length; i++)
                {
                    var typedChar = clipboardText[i];
                    bool result = maskHelper!.MatchWithMask(typedChar, true, false);
                    if (!result)
                    {
                        OnMaskInputRejected(this.SelectionStart, typedChar);
                        break;
                    }
                }
            }
        }
        else if (PasswordChar != '\0')
        {
            MaskedText = InsertString(clipboardText);
        }

        SetSelection(maskHelper!.MoveToPrompt(this.SelectionStart));
    }

    /// <summary>
    /// Deletes the characters removed from the view from the mask as well, with isRendered set so
    /// the rewrites do not start new text changes. It also cancels any pending password-delay
    /// reveal.
    /// </summary>
    void UpdateTextChanged(int beforeCount, int afterCount)
    {
        if (string.IsNullOrEmpty(Mask) && MaskedText.Length == 0)
        {
            return;
        }

        isRendered = true;
        if (isDeletePress)
        {
            if (this.SelectionStart >= 0 && this.SelectionStart < MaskedText.Length)
            {
                int start = this.SelectionStart;
                // A forward delete removes before minus after characters from the caret: at caret
                // 3, removing 2 ends at 5.
                int count = start + (beforeCount - afterCount);
                isbackPressed = true;
                if (handler != null)
                {
                    handler.RemoveCallbacks(runnable!);
                    handler = null;
                }

                for (int i = start; i < count; i = Delete(i, ref count) + 1)
                {
                }
            }
        }
        else if (afterCount > 0)
        {
            DisplayPasteText(virtualKeyBoardText!);
        }
        else
        {
            if (this.SelectionStart >= 0 && this.SelectionStart < MaskedText.Length)
            {
                // Backspace: with the caret at 4 after removing one character, the range given to
                // the helper runs from 3 to 4.
                int decreasingvalue = this.SelectionStart - 1;
                int deleteIndex = decreasingvalue + (beforeCount - afterCount);
                if (handler != null)
                {
                    handler.RemoveCallbacks(runnable!);
                    handler = null;
                }

                isbackPressed = true;
                maskHelper!.BackSpace(deleteIndex, decreasingvalue);
            }
        }

        isDeletePress = false;
        isbackPressed = false;
        isRendered = false;
    }

    /// <summary>
    /// The result is kept in isTextValidatedMask, so the MaskedText setter skips the password-delay
    /// reveal for a rejected character.
    /// </summary>
    bool CheckTextWithExpression(char typedChar)
    {
        isTextValidatedMask = maskHelper!.MatchWithMask(typedChar, skipLiterals, skipLiterals);
        return isTextValidatedMask;
    }

    /// <summary>
    /// Raises MaskInputRejected with a hint based on the mask element at the position: digit,
    /// letter, alphanumeric or signed digit. A position with no element reports
    /// UnavailableEditPosition.
    /// </summary>
    void OnMaskInputRejected(int position, char typedChar)
    {
        if (MaskInputRejected == null)
        {
            return;
        }
        else
        {
            var property = maskHelper!.GetMaskProperty(position);
            if (property != null)
            {
                string regularExpression = property.RegularExpression!;
                if (property.IsDigit)
                {
                    if (regularExpression == "9")
                    {
                        if (!char.IsDigit(typedChar) || typedChar == ' ')
                        {
                            MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.DigitExpected));
                        }
                    }
                    else if (!char.IsDigit(typedChar))
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.DigitExpected));
                    }
                }
                else if (property.IsAlphabet)
                {
                    if (!char.IsLetter(typedChar))
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.LetterExpected));
                    }
                }
                else if (property.IsAlphaNumeric)
                {
                    // An element whose expression is "a" lets a space through; other alphanumeric
                    // elements reject anything that is not an ASCII letter or digit.
                    if (regularExpression == "a" && !MaskHelper.IsASCIIAlphanumeric(typedChar) && typedChar != ' ')
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.AlphanumericCharacterExpected));
                    }
                    else if (!MaskHelper.IsASCIIAlphanumeric(typedChar))
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.AlphanumericCharacterExpected));
                    }
                }
                else if (property.IsDigitWithSign)
                {
                    // An element whose expression is "#" also accepts '+' and '-'; other
                    // signed-digit elements report every non-digit.
                    if (regularExpression == "#" && !char.IsDigit(typedChar) && typedChar != '+' && typedChar != '-')
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.SignedDigitExpected));
                    }
                    else if (!char.IsDigit(typedChar))
                    {
                        MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.SignedDigitExpected));
                    }
                }
            }
            else
            {
                MaskInputRejected!(this, new MaskInputRejectedEventArgs(position, MaskedTextResultHint.UnavailableEditPosition));
            }
        }
    }

    /// <summary>
    /// Builds the extra accepted-character set for the key listener: the prompt character followed
    /// by the data of each literal element, with repeats allowed.
    /// </summary>
    string GetLiteralAndPromptChars()
    {
        string literalAndPromptChars = this.PromptChar.ToString();
        foreach (var maskElement in MaskWrapper!)
        {
            if (maskElement.IsLiteral == true)
            {
                literalAndPromptChars += maskElement.MaskData;
            }
        }

        return literalAndPromptChars;
    }

    /// <summary>
    /// Shows an alert dialog with a fixed title, the given message and a button that only closes
    /// it.
    /// </summary>
    void ShowLicenseMessage(string message)
    {
        AlertDialog? alertDialog = new AlertDialog.Builder(Context!).Create();
        alertDialog.SetTitle("Syncfusion licensing");
        alertDialog.SetMessage(message);
        alertDialog.SetButton("OK", (sender, e) =>
        {
            return;
        });
        alertDialog.Show();
    }

    /// <summary>
    /// Home hides the keyboard if focus has already seen a window and input manager. Forward delete
    /// sets isDeletePress so the next deletion takes the forward path. Every key is left unhandled
    /// so normal editing goes on.
    /// </summary>
    void MaskedEditText_KeyPress(object? sender, View.KeyEventArgs e)
    {
        if (e.KeyCode == Keycode.Home)
        {
            if (window == null || inputManager == null)
            {
                return;
            }

            window.SetSoftInputMode(SoftInput.StateHidden);
            inputManager.HideSoftInputFromWindow(WindowToken, 0);
        }
        else if (e.KeyCode == Keycode.ForwardDel)
        {
            isDeletePress = true;
            e.Handled = false;
        }
        else if (e.KeyCode == Keycode.Del)
        {
            e.Handled = false;
        }
        else
        {
            e.Handled = false;
        }
    }

    Drawable GetCloseButtonDrawable()
    {
        return Context!.GetDrawable(Resource.Drawable.maskededit_clear_button);
    }

    /// <summary>
    /// Runs only while focused on API 21 or later. A cleared mask layout resets the caret to the
    /// first prompt, a non-empty field places any close drawable on the end side for its layout
    /// direction, and an empty field drops compound drawables. An active Error leaves the drawables
    /// unchanged.
    /// </summary>
    void AddorRemoveClearButtonToView()
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
        {
            if (!this.IsFocused)
            {
                return;
            }

            if ((MaskedText?.Length > 0) && MaskedText.Equals(displayText) && IsClearButtonPressed)
            {
                RemoveClearButtonFromView();
            }
            else if (Text!.Length > 0)
            {
                Drawable? closeButton = ClearButtonVisibility == ClearButtonVisibilityMode.WhileEditing && ((this.MaskedText?.Length > 0) || ((this.Text?.Length > 0) && string.IsNullOrEmpty(Mask))) ? this.GetCloseButtonDrawable() : null;
                if (closeButton == null && Error != null)
                {
                    return;
                }

                if (closeButton != null)
                {
                    if (!string.IsNullOrEmpty(Text) && Error != null)
                    {
                        if (Text == MaskedText && Mask != null)
                        {
                            return;
                        }

                        Error = null;
                    }

                    SetCompoundDrawables(null, null, null, null);
                }

                if (this.LayoutDirection == LayoutDirection.Ltr)
                {
                    SetCompoundDrawablesWithIntrinsicBounds(null, null, closeButton, null);
                }
                else if (this.LayoutDirection == LayoutDirection.Rtl)
                {
                    SetCompoundDrawablesWithIntrinsicBounds(closeButton, null, null, null);
                }
            }
            else
            {
                if (Error != null)
                {
                    return;
                }

                SetCompoundDrawables(null, null, null, null);
            }
        }
        else
        {
            if (Error != null)
            {
                return;
            }

            SetCompoundDrawables(null, null, null, null);
        }
    }

    /// <summary>
    /// Sends the caret to the first editable prompt and stores its index for OnSelectionChanged.
    /// textSetOnFocus keeps the next write from being treated as a typed password character.
    /// </summary>
    void RemoveClearButtonFromView()
    {
        textSetOnFocus = true;
        SetSelection(0);
        maskHelper!.MoveToPrompt(0);
        selection = this.SelectionStart;
        SetCompoundDrawables(null, null, null, null);
    }

    /// <summary>
    /// Saves the text before each user change so a rejected change can be undone. It is skipped
    /// while SetMaskedText rewrites the buffer.
    /// </summary>
    void MaskedEditText_BeforeTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (isEditableTextCleared)
        {
            return;
        }
        isTextChanged = true;
        prevText = e.Text!.ToString();
    }

    /// <summary>
    /// Plain text with no mask and no password character only updates Value in KeyPress mode.
    /// Masked or password text is processed once per user change, guarded by isTextChanged and
    /// isRendered, then validated and written back to Value.
    /// </summary>
    void MaskedEdit_TextChanged(object? sender, TextChangedEventArgs e)
    {
        if (isEditableTextCleared)
        {
            return;
        }
        IsValueUpdate = false;
        if (string.IsNullOrEmpty(Mask) && !isRendered && PasswordChar == '\0')
        {
            if (ValidationMode == InputValidationMode.KeyPress)
            {
                maskHelper!.SetValueFromText();
            }

            IsValueUpdate = true;
            AddorRemoveClearButtonToView();
            return;
        }
        else if (isTextChanged && !isRendered)
        {
            isTextChanged = false;
            if (!isRendered)
            {
                prevMask = MaskedText;
            }

            typedString = e.Text!.ToString();
            // With password delay on, the change start is stored so the reveal can clamp its
            // position. A pending textSetOnFocus flag is cleared on the first change after focus.
            if (EnablePasswordDelay && !textSetOnFocus)
            {
                isTextValidatedMask = true;
                changeStart = e.Start;
                this.UpdateTextChanged(typedString, e.BeforeCount, e.AfterCount, e.Start);
                IsValueUpdate = true;
            }
            else
            {
                if (EnablePasswordDelay && textSetOnFocus)
                {
                    textSetOnFocus = false;
                }

                this.UpdateTextChanged(typedString, e.BeforeCount, e.AfterCount, e.Start);
                IsValueUpdate = true;
            }

            if (!string.IsNullOrEmpty(Mask) || PasswordChar != '\0')
            {
                // Text emptied by editing while focused is replaced with the prompt layout, so the
                // mask stays visible.
                if (!MaskedText.Equals(displayText) && string.IsNullOrEmpty(MaskedText) && isFocussed)
                {
                    MaskedText = displayText!;
                }

                if (ValidationMode == InputValidationMode.KeyPress)
                {
                    HasError = maskHelper!.ValidateText();
                    if (HasError)
                    {
                        drawable.SetColorFilter(ErrorBorderColor, PorterDuff.Mode.SrcAtop);
                    }
                    else
                    {
                        drawable.ClearColorFilter();
                        if (isCustomBorder)
                        {
                            drawable.SetColorFilter(BorderColor, PorterDuff.Mode.SrcAtop);
                        }
                    }
                }

                if (ValidationMode == InputValidationMode.KeyPress && prevMask != MaskedText && !isRendered)
                {
                    maskHelper!.SetValueFromText();
                }
            }
        }

        AddorRemoveClearButtonToView();
    }

    /// <summary>
    /// Replaces each character with PasswordChar and rebuilds the real value. A non-password
    /// character is new input; a password character maps to the next saved character. Saved "ab"
    /// with text "••c" gives "abc" and CharPosition 2. When the length is unchanged, a new
    /// character also uses up a saved one: "abc" with "•x•" gives "axc".
    /// </summary>
    string InsertString(string originalString)
    {
        var cursorPosition = this.SelectionStart;
        var result = string.Empty;
        var prevValue = OriginalPasswordValue;
        OriginalPasswordValue = string.Empty;
        var passwordCharCount = 0;
        for (int i = 0; i < originalString.Length; i++)
        {
            result += PasswordChar;
            if (originalString[i] != PasswordChar)
            {
                OriginalPasswordValue += originalString[i];
                this.CharPosition = i;
                SetSelection(i);
                if (originalString.Length == prevValue.Length)
                {
                    ++passwordCharCount;
                }
            }
            else
            {
                OriginalPasswordValue += prevValue[passwordCharCount];
                ++passwordCharCount;
            }
        }

        return result;
    }

    /// <summary>
    /// Rewrites the editable buffer in place with isEditableTextCleared set so the text and
    /// selection handlers ignore it. With an Error shown or no editable buffer, SetText is used
    /// instead.
    /// </summary>
    void SetMaskedText(string value)
    {
        if (this.EditableText != null && Error == null)
        {
            isEditableTextCleared = true;
            this.EditableText!.Clear();
            this.EditableText.Append(value);
            isEditableTextCleared = false;
        }
        else
        {
            SetText(value, TextView.BufferType.Editable);
        }
    }

    /// <summary>
    /// Gives PhonePasteHelper access to the mask elements by index. With no mask or no elements it
    /// returns an empty string.
    /// </summary>
    string GetMaskPrefixDigits()
    {
        if (string.IsNullOrEmpty(Mask) || MaskWrapper == null || MaskWrapper.Count == 0)
        {
            return string.Empty;
        }

        return SolmeTix.MaskedEdit.Helpers.PhonePasteHelper.GetMaskPrefixDigits(
            index => MaskWrapper[index].MaskData,
            index => MaskWrapper[index].IsLiteral == true,
            MaskWrapper.Count);
    }

    /// <summary>
    /// Reduces the pasted text to digits with the mask's prefix taken into account. If nothing is
    /// left the field is unchanged; otherwise it is cleared and each digit is fed from the first
    /// prompt until one is rejected.
    /// </summary>
    void SmartPhonePaste(string clipboardText)
    {
        string maskPrefixDigits = GetMaskPrefixDigits();
        string digitsOnly = SolmeTix.MaskedEdit.Helpers.PhonePasteHelper.ProcessPhoneDigits(clipboardText, maskPrefixDigits);

        if (string.IsNullOrEmpty(digitsOnly))
        {
            return;
        }

        isClearButtonPressed = true;
        ClearMaskTextValue();
        isClearButtonPressed = false;
        SetSelection(0);
        maskHelper!.MoveToPrompt(0);
        for (int i = 0; i < digitsOnly.Length; i++)
        {
            char c = digitsOnly[i];
            bool result = maskHelper.MatchWithMask(c, true, false);
            if (!result)
            {
                OnMaskInputRejected(this.SelectionStart, c);
                break;
            }
        }
    }
}
