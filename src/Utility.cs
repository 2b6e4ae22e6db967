using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Crosstales.BWF.Manager;
using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// Helpers shared by the scripts: panel layout, text formatting, validation and query strings.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// A countdown as shown on screen, rounded up to whole seconds: 75.2 gives "1:16", and under
		/// a minute only the seconds, as in "5" (callers pad that to "05").
		/// </summary>
		public static string GetTimeInMinutesSeconds(float seconds)
		{
			int totalSeconds = Mathf.CeilToInt(Mathf.Max(0f, seconds));
			int minutes = totalSeconds / 60;
			int remainder = totalSeconds % 60;
			if (minutes > 0)
			{
				return string.Format("{0}:{1:00}", minutes, remainder);
			}
			return remainder.ToString();
		}

		/// <summary>
		/// Destroys every child of the panel at once and empties the list in place, so the caller can
		/// fill the same list again straight away.
		/// </summary>
		public static void ClearPanel(RectTransform panel, List<RectTransform> items)
		{
			if (items != null)
			{
				items.Clear();
			}
			if (panel == null)
			{
				return;
			}
			// Children are collected first, because destroying one changes the child indexes.
			List<GameObject> children = new List<GameObject>();
			for (int i = 0; i < panel.childCount; i++)
			{
				children.Add(panel.GetChild(i).gameObject);
			}
			foreach (GameObject child in children)
			{
				MonoBehaviour.DestroyImmediate(child);
			}
		}

		/// <summary>
		/// Lays the items out in a grid on the items panel, left to right and top to bottom. Each cell
		/// is the view's width divided by the columns and the view's height divided by the rows in
		/// view (so 2.5 rows in view shows two and a half rows); spacing is taken off each cell. The
		/// items panel, which the callers anchor at (0, 0), stretches down from the view's top to hold
		/// every row. Item positions are from the panel's centre.
		/// </summary>
		public static void ArrangeItemsOnPanel(RectTransform view, RectTransform itemsPanel, List<RectTransform> items, float rowsInView, float columns, float spacingX = 0f, float spacingY = 0f)
		{
			items.RemoveAll(x => x == null);
			int columnCount = Mathf.Max(1, Mathf.RoundToInt(columns));
			float viewWidth = Mathf.Abs(view.rect.width);
			float viewHeight = Mathf.Abs(view.rect.height);
			float cellWidth = viewWidth / columnCount;
			float cellHeight = rowsInView > 0f ? viewHeight / rowsInView : viewHeight;
			int rowCount = (items.Count + columnCount - 1) / columnCount;
			float totalHeight = rowCount * cellHeight;
			float panelHeight = Mathf.Max(totalHeight, viewHeight);

			itemsPanel.offsetMax = new Vector2(0f, 0f);
			itemsPanel.offsetMin = new Vector2(0f, viewHeight - panelHeight);

			for (int i = 0; i < items.Count; i++)
			{
				int row = i / columnCount;
				int column = i % columnCount;
				items[i].sizeDelta = new Vector2(cellWidth - spacingX, cellHeight - spacingY);
				items[i].anchoredPosition = new Vector2((column + 0.5f) * cellWidth - (viewWidth / 2f), (panelHeight / 2f) - ((row + 0.5f) * cellHeight));
			}
		}

		/// <summary>
		/// The texture as PNG bytes, for the image cache.
		/// </summary>
		public static byte[] GetBytesFromTexture(Texture2D texture)
		{
			return texture.EncodeToPNG();
		}

		/// <summary>
		/// Splits a joined name into words: "UserName" gives "User Name", "MobileNumber" gives
		/// "Mobile Number"; text that already has spaces is kept.
		/// </summary>
		public static string GetHumanisedString(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1]))
				{
					builder.Append(' ');
				}
				builder.Append(text[i]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// True when the text holds a bad word of the named sources (all sources when null). Empty
		/// text is clean.
		/// </summary>
		public static bool IsProfane(string text, List<string> sources)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			return BadWordManager.Contains(text, sources);
		}

		/// <summary>
		/// A random key of upper-case letters and digits, leaving out the look-alikes 0, O, 1 and I.
		/// </summary>
		public static string GetRandomString(int length = 8)
		{
			const string characters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			StringBuilder builder = new StringBuilder(length);
			for (int i = 0; i < length; i++)
			{
				builder.Append(characters[RandomNumberGenerator.GetInt32(characters.Length)]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// The text for a form field: null gives an empty string.
		/// </summary>
		public static string GetValidString(string value)
		{
			return string.IsNullOrEmpty(value) ? string.Empty : value;
		}

		/// <summary>
		/// The number for a form field: 0 or less (not set) gives an empty string.
		/// </summary>
		public static string GetValidString(int value)
		{
			return value > 0 ? value.ToString() : string.Empty;
		}

		/// <summary>
		/// A shuffled copy of the array (Fisher-Yates).
		/// </summary>
		public static T[] ShuffleArray<T>(T[] array)
		{
			T[] result = (T[])array.Clone();
			for (int i = result.Length - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T temp = result[i];
				result[i] = result[j];
				result[j] = temp;
			}
			return result;
		}

		/// <summary>
		/// "?key=value&amp;key=value" with keys and values URL-escaped, or an empty string when there
		/// are no parameters.
		/// </summary>
		public static string GetQueryString(Dictionary<string, string> parameters)
		{
			if (parameters == null || parameters.Count == 0)
			{
				return string.Empty;
			}
			return "?" + string.Join("&", parameters.Select(x => string.Format("{0}={1}", Uri.EscapeDataString(x.Key), Uri.EscapeDataString(x.Value ?? string.Empty))));
		}

		/// <summary>
		/// True when both times fall on the same calendar day.
		/// </summary>
		public static bool AreDatePartsEqual(DateTime first, DateTime second)
		{
			return first.Date == second.Date;
		}

		/// <summary>
		/// The XP at which the player reaches the next level (the figure after the slash of the XP
		/// bar), from the player's XP in StatsManager.
		/// </summary>
		public static int GetRequiredXPNextLevel()
		{
			int xp = StatsManager.Instance != null ? StatsManager.Instance.ExperiencePoints : 0;
			return Levels.GetMinXPForLevel(1 + Levels.GetLevelByXp(xp));
		}

		/// <summary>
		/// The gender for the profile from a stored sex value by its first letter: "m" gives "Male",
		/// "f" "Female", "o" "Other"; anything else an empty string.
		/// </summary>
		public static string GetGenderByInitial(this string sex)
		{
			if (string.IsNullOrEmpty(sex) || string.IsNullOrEmpty(sex.Trim()))
			{
				return string.Empty;
			}
			switch (char.ToLowerInvariant(sex.Trim()[0]))
			{
				case 'm':
					return "Male";
				case 'f':
					return "Female";
				case 'o':
					return "Other";
				default:
					return string.Empty;
			}
		}
	}
}
