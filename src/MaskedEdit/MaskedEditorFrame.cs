/*
 * A bindable model in which every property setter goes through one Set helper. Set compares the
 * old and new values, stores the new one and raises PropertyChanged under the caller's name.
 * RequestEditorAction is separate from the properties and passes a request straight to the
 * EditorActionRequested subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolmeTix.MaskedEdit
{
	/// <summary>
	/// The cross-platform model of a masked editor. Each property raises PropertyChanged with its
	/// name when its value changes.
	/// </summary>
	public class MaskedEditorFrame : INotifyPropertyChanged
	{
		private string? _text;
		private string? _displayHint;
		private string _mask = string.Empty;
		private MaskType _maskType;
		private MaskFormat _maskFormat;
		private char? _promptChar;
		private EditorRequestType _returnKeyType;
		private InputType _inputType;
		private bool _active;

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>Raised when the editor asks for an action, such as moving on or sending.</summary>
		public event EventHandler<EditorRequestType>? EditorActionRequested;

		public string? Text { get => _text; set => Set(ref _text, value); }

		public string? DisplayHint { get => _displayHint; set => Set(ref _displayHint, value); }

		public string Mask { get => _mask; set => Set(ref _mask, value); }

		public MaskType MaskType { get => _maskType; set => Set(ref _maskType, value); }

		public MaskFormat MaskFormat { get => _maskFormat; set => Set(ref _maskFormat, value); }

		public char? PromptChar { get => _promptChar; set => Set(ref _promptChar, value); }

		public EditorRequestType ReturnKeyType { get => _returnKeyType; set => Set(ref _returnKeyType, value); }

		public InputType InputType { get => _inputType; set => Set(ref _inputType, value); }

		public bool Active { get => _active; set => Set(ref _active, value); }

		public void RequestEditorAction(EditorRequestType request)
		{
			// With no subscriber attached, the request is dropped without any error.
			EditorActionRequested?.Invoke(this, request);
		}

		private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
		{
			// The static Equals also handles null on either side, so assigning an equal value
			// raises nothing. For example, setting Mask to "(000)" twice gives one event.
			if (Equals(field, value))
				return;
			// The field is stored before the event is raised, so handlers that read the property
			// see the new value.
			field = value;
			// CallerMemberName fills in the property's name, so inside the Mask setter the event
			// carries "Mask".
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
