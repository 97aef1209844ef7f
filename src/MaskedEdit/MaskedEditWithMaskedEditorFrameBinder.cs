/*
 * Keeps an Android masked-edit view and its MaskedEditorFrame in step. Bind saves the view's
 * starting input type, pushes each frame property into the view, then subscribes to frame property
 * changes and to view focus, editor-action and value events, which Unbind detaches again. Frame
 * changes reach the view through the Update methods, while focus and edited text flow back into
 * the frame.
 */
using System.Linq;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Text;
using Android.Graphics;
using SolmeTix.Trimming;

namespace SolmeTix.MaskedEdit
{
	public class MaskedEditWithMaskedEditorFrameBinder
			: BindingController<MaskedEdit, MaskedEditorFrame>
	{
		/// <summary>
		/// Unbind strips length filters only when this holds true; null counts as false.
		/// </summary>
		private bool? _manageLengthFilter;

		/// <summary>
		/// The view's own input type at Bind, restored when the frame's input type matches no
		/// mapped case.
		/// </summary>
		private Android.Text.InputTypes _defaultInputType;

		protected override void Bind()
		{
			// Read before UpdateInputType runs, so the fallback is the original type, not a mapped
			// one.
			_defaultInputType = View.InputType;
			UpdateMaskType();
			UpdateMaskFormat();
			UpdateMask();
			UpdatePromptChar();
			UpdateText();
			UpdateHint();
			UpdateReturnKey();
			UpdateInputType();

			// Handlers attach after the initial push, so setting View.Value above does not echo
			// back into Frame.Text.
			Frame.PropertyChanged += OnFramePropertyChanged;
			View.FocusChange += OnViewFocusChange;
			View.EditorAction += OnEditorAction;
			View.ValueChanged += View_ValueChanged;
		}

		private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			// Any editor action is forwarded as the frame's configured return key type, whatever
			// the keyboard reported.
			Frame.RequestEditorAction(Frame.ReturnKeyType);
		}

		protected override void Unbind()
		{
			Frame.PropertyChanged -= OnFramePropertyChanged;
			View.EditorAction -= OnEditorAction;
			View.FocusChange -= OnViewFocusChange;
			View.ValueChanged -= View_ValueChanged;

			if (_manageLengthFilter.HasValue 
				&& _manageLengthFilter.Value)
			{
				// Only length filters are removed; every other filter is kept.
				View.SetFilters(
					View.GetFilters()
						.Where(x => x is not InputFilterLengthFilter)
						.ToArray());
			}

			base.Unbind();
		}

		private void UpdateReturnKey()
		{
			// Return key types with no case leave ImeOptions unchanged.
			switch(Frame.ReturnKeyType)
			{
				case EditorRequestType.Done:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
					break;
				case EditorRequestType.Next:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Next;
					break;
				case EditorRequestType.Send:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Send;
					break;
				case EditorRequestType.Previous:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Previous;
					break;
				case EditorRequestType.Go:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Go;
					break;
				case EditorRequestType.Search:
					View.ImeOptions = Android.Views.InputMethods.ImeAction.Search;
					break;
			}
		}

		private void UpdateInputType()
		{
			View.ControlInputType = Frame.InputType;

			//	Map Frame's InputType to specific Password and Numeric Inputs
			switch(Frame.InputType)
			{
				case SolmeTix.InputType.Text:
					View.InputType = Android.Text.InputTypes.ClassText;
					break;

				case SolmeTix.InputType.Numeric:
					// The decimal flag lets the number keyboard accept a fractional point.
					View.InputType = Android.Text.InputTypes.ClassNumber 
						| Android.Text.InputTypes.NumberFlagDecimal;
					break;

				case SolmeTix.InputType.PhoneNumber:
					View.InputType = Android.Text.InputTypes.ClassPhone;
					break;

				case SolmeTix.InputType.Email:
					View.InputType = Android.Text.InputTypes.ClassText
										| Android.Text.InputTypes.TextVariationEmailAddress;
					break;

				case SolmeTix.InputType.Password:
					View.InputType = Android.Text.InputTypes.ClassText
										| Android.Text.InputTypes.TextVariationPassword;
					break;

				default:
					View.InputType = _defaultInputType;
					break;
			}
		}

		private void UpdateText()
		{
			if(View is null)
				return;

			View.Value = Frame.Text;
		}

		private void UpdateHint()
		{
			if(View is null)
				return;

			// A null hint becomes an empty string.
			View.Hint = Frame.DisplayHint ?? string.Empty;
		}

		private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if(args.PropertyName == "DisplayHint")
				UpdateHint();
			else if(args.PropertyName == "Active")
				UpdateText();
			else if(args.PropertyName == "Text")
				UpdateText();
			else if(args.PropertyName == "ReturnKeyType")
				UpdateReturnKey();
			else if(args.PropertyName == "InputType")
				UpdateInputType();
			else
			{
				if(args.PropertyName == "Mask")
					UpdateMask();
				else if(args.PropertyName == "MaskType")
					UpdateMaskType();
				else if(args.PropertyName == "MaskFormat")
					UpdateMaskFormat();
				else if(args.PropertyName == "PromptChar")
					UpdatePromptChar();
			}
		}

		private void OnViewFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
		{
			// View focus drives the frame's Active flag.
			Frame.Active = e.HasFocus;
		}

		private void View_ValueChanged(object? sender, ValueChangedEventArgs eventArgs)
		{
			// Equal text is skipped, so the frame is only written when the view's value really
			// differs.
			if(Frame.Text == View.Value)
				return;

			Frame.Text = View.Value;
		}


		// **** MASK PROPERTIES *****

		private void UpdateMask()
		{
			View.Mask = Frame.Mask;
		}


		private void UpdateMaskType()
		{
			View.MaskType = Frame.MaskType;
		}

		private void UpdateMaskFormat()
		{	
			View.ValueMaskFormat = Frame.MaskFormat;
		}


		// **** PROMPT CHAR PROPERTY *****
		private void UpdatePromptChar()
		{
			// A null prompt char leaves the view's current prompt character in place.
			if(!Frame.PromptChar.HasValue)
				return;
			
			View.PromptChar = Frame.PromptChar.Value;
		}
	}
}
