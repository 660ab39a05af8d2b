// Stand-in for the UI toolkit's InputField: validated text shown in its Text, onValueChanged, focus by click or selection, onEndEdit when focus leaves.
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, IPointerClickHandler
	{
		/// <summary>
		/// Only two of the toolkit's content types exist here; the toolkit's also has
		/// DecimalNumber, Alphanumeric, Password and others.
		/// </summary>
		public enum ContentType
		{
			Standard,
			IntegerNumber
		}

		public enum CharacterValidation
		{
			None,
			Integer,
			Decimal
		}

		// Returns the character to insert, or '\0' to drop it.
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[System.Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[System.Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		private Text m_TextComponent;

		private string textValue = "";
		private ContentType contentTypeValue = ContentType.Standard;
		[System.NonSerialized]
		private bool focused;

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public OnValidateInput onValidateInput { get; set; }

		public CharacterValidation characterValidation { get; set; } = CharacterValidation.None;

		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; }
		}

		// The content type sets the matching character validation.
		public ContentType contentType
		{
			get { return contentTypeValue; }
			// In the toolkit a content type also sets the line, input and keyboard types; this
			// stub sets only the character validation.
			set
			{
				contentTypeValue = value;
				characterValidation = value == ContentType.IntegerNumber ? CharacterValidation.Integer : CharacterValidation.None;
			}
		}

		// Each character passes the validation, as typed text would; a change is shown in textComponent
		// and raises onValueChanged.
		public string text
		{
			get { return textValue; }
			set
			{
				string next = Validated(value ?? "");
				if (next == textValue)
				{
					return;
				}
				textValue = next;
				if (m_TextComponent != null)
				{
					m_TextComponent.text = next;
				}
				onValueChanged.Invoke(next);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (AcceptsClick(eventData))
			{
				focused = true;
			}
		}

		internal override void OnSelected()
		{
			if (IsActive() && interactable)
			{
				focused = true;
			}
		}

		internal override void OnDeselected()
		{
			if (focused)
			{
				focused = false;
				onEndEdit.Invoke(textValue);
			}
		}

		private void OnDisable()
		{
			focused = false;
		}

		private string Validated(string input)
		{
			if (onValidateInput == null && characterValidation == CharacterValidation.None)
			{
				return input;
			}
			OnValidateInput validate = onValidateInput ?? BuiltInValidation;
			StringBuilder result = new StringBuilder();
			foreach (char c in input)
			{
				char accepted = validate(result.ToString(), result.Length, c);
				if (accepted != '\0')
				{
					result.Append(accepted);
				}
			}
			return result.ToString();
		}

		private char BuiltInValidation(string current, int pos, char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return ch;
			}
			if (ch == '-' && pos == 0 && !current.Contains("-"))
			{
				return ch;
			}
			if (ch == '.' && characterValidation == CharacterValidation.Decimal && !current.Contains("."))
			{
				return ch;
			}
			return '\0';
		}
	}
}
