// Stand-in for Unity's UI controls (UnityEngine.UI.Selectable, Button, Toggle, Slider, InputField, ScrollRect).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;

		// What a player can touch: interactable, enabled, and on an active object.
		protected bool IsTouchable()
		{
			return interactable && isActiveAndEnabled;
		}
	}

	public class Button : Selectable
	{
		public UnityEvent onClick { get; set; } = new UnityEvent();

		// Host: a tap. Fires onClick only when the button can be touched; false when the tap did nothing.
		public bool Press()
		{
			if (!IsTouchable())
			{
				return false;
			}
			onClick.Invoke();
			return true;
		}
	}

	public class Toggle : Selectable
	{
		public bool isOn { get; set; }

		// Host: the player sets the toggle; false when it cannot be touched.
		public bool Set(bool on)
		{
			if (!IsTouchable())
			{
				return false;
			}
			isOn = on;
			return true;
		}
	}

	public class Slider : Selectable
	{
		// The game's sliders show a percentage, so the scene's range is 0..100.
		public float minValue = 0f;

		public float maxValue = 100f;

		private float m_Value;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Math.Clamp(value, minValue, maxValue); }
		}
	}

	public class InputField : Selectable
	{
		public enum ContentType
		{
			Standard,
			IntegerNumber,
			Alphanumeric,
			Name,
			EmailAddress,
			Password,
			Custom
		}

		public class OnChangeEvent : UnityEvent<string>
		{
		}

		private string m_Text = string.Empty;

		private int m_Caret;

		public ContentType contentType { get; set; } = ContentType.Standard;

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		// Setting the text fires onValueChanged only when it changes.
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (v == m_Text)
				{
					return;
				}
				m_Text = v;
				m_Caret = Math.Clamp(m_Caret, 0, m_Text.Length);
				onValueChanged.Invoke(m_Text);
			}
		}

		public int caretPosition
		{
			get { return m_Caret; }
			set { m_Caret = Math.Clamp(value, 0, m_Text.Length); }
		}

		// Host: the player clears the field and types the text one key at a time; keys the content
		// type does not allow are dropped (as the phone's keyboard does), and each accepted key fires
		// onValueChanged. False when the field cannot be touched.
		public bool Type(string typed)
		{
			if (!IsTouchable())
			{
				return false;
			}
			text = string.Empty;
			foreach (char c in typed ?? string.Empty)
			{
				char k = Accept(m_Text, c);
				if (k != '\0')
				{
					text = m_Text + k;
					m_Caret = m_Text.Length;
				}
			}
			return true;
		}

		// The key as it goes in after text, or '\0' when the content type refuses it.
		private char Accept(string before, char c)
		{
			char prev = before.Length > 0 ? before[before.Length - 1] : '\0';
			switch (contentType)
			{
				case ContentType.IntegerNumber:
					return char.IsDigit(c) || (c == '-' && before.Length == 0) ? c : '\0';
				case ContentType.Alphanumeric:
					return IsAsciiLetterOrDigit(c) ? c : '\0';
				case ContentType.Name:
					if (char.IsLetter(c))
					{
						return prev == '\0' || prev == ' ' ? char.ToUpperInvariant(c) : c;
					}
					if (c == ' ')
					{
						return prev != '\0' && prev != ' ' ? c : '\0';
					}
					return c == '\'' && char.IsLetter(prev) ? c : '\0';
				case ContentType.EmailAddress:
					if (IsAsciiLetterOrDigit(c) || "!#$%&'*+-/=?^_`{|}~".IndexOf(c) >= 0)
					{
						return c;
					}
					if (c == '@')
					{
						return before.IndexOf('@') < 0 ? c : '\0';
					}
					return c == '.' && prev != '.' ? c : '\0';
				default:
					return c;
			}
		}

		private static bool IsAsciiLetterOrDigit(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		// 1 is the top of the content, 0 the bottom.
		public float verticalNormalizedPosition
		{
			get { return m_Vertical; }
			set { m_Vertical = Math.Clamp(value, 0f, 1f); }
		}

		private float m_Vertical = 1f;
	}
}
