// Stand-in for Unity's UI graphics (UnityEngine.UI.Graphic, Text, Image).
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
	}

	public class Text : Graphic
	{
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }

		public bool preserveAspect { get; set; }
	}
}
