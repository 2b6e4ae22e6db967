// Stand-in only (no Unity counterpart): what the host's `show path` prints of an object's UI parts.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UI
{
	public static class UIState
	{
		// e.g. `active=True text="Play" sprite=Avatar3 interactable=False value=60`; each part only when
		// the object holds a component with it (Text or InputField, Image, a Selectable, Slider or Toggle).
		// Looks without adding blank components.
		public static string Describe(GameObject go)
		{
			if (go == null)
			{
				return "missing";
			}
			List<string> parts = new List<string>();
			parts.Add("active=" + go.activeInHierarchy);
			Text label = (Text)go.FindComponent(typeof(Text));
			InputField field = (InputField)go.FindComponent(typeof(InputField));
			if (label != null)
			{
				parts.Add("text=\"" + label.text + "\"");
			}
			else if (field != null)
			{
				parts.Add("text=\"" + field.text + "\"");
			}
			Image image = (Image)go.FindComponent(typeof(Image));
			if (image != null)
			{
				parts.Add("sprite=" + (image.sprite == null ? "none" : image.sprite.name));
			}
			Selectable control = (Selectable)go.FindComponent(typeof(Selectable));
			if (control != null)
			{
				parts.Add("interactable=" + control.interactable);
			}
			Slider slider = (Slider)go.FindComponent(typeof(Slider));
			Toggle toggle = (Toggle)go.FindComponent(typeof(Toggle));
			if (slider != null)
			{
				parts.Add("value=" + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
			}
			else if (toggle != null)
			{
				parts.Add("value=" + (toggle.isOn ? "on" : "off"));
			}
			return string.Join(" ", parts);
		}
	}
}
