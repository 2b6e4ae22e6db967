// Stands in for the Crosstales Bad Word Filter plugin (namespaces Crosstales.BWF, .Model,
// .Provider, .Manager and its older BadWordFilter namespace): text providers with named sources
// of words, read from a short word list (stubs/data/badwords.txt, copied to data/ beside the
// binaries), and the check Utility.IsProfane asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Crosstales.BWF
{
	public static class Config
	{
		/// <summary>The word list the providers read: "[source name]" lines, then one word a line.</summary>
		public static string WordListPath = Path.Combine(AppContext.BaseDirectory, "data", "badwords.txt");
	}
}

namespace Crosstales.BWF.Model
{
	public class Source
	{
		public Source(string name, IEnumerable<string> words)
		{
			Name = name;
			Words = new HashSet<string>(words, StringComparer.OrdinalIgnoreCase);
		}

		public string Name { get; private set; }

		public HashSet<string> Words { get; private set; }
	}
}

namespace BadWordFilter
{
	using Crosstales.BWF.Model;

	public static class WordListReader
	{
		/// <summary>Reads "[name]" sections of words; '#' starts a comment line.</summary>
		public static List<Source> Read(string path)
		{
			var sources = new List<Source>();
			string name = null;
			var words = new List<string>();
			foreach (var raw in File.ReadAllLines(path))
			{
				var line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					if (name != null) sources.Add(new Source(name, words));
					name = line.Substring(1, line.Length - 2).Trim();
					words = new List<string>();
				}
				else if (name != null)
					words.Add(line);
			}
			if (name != null) sources.Add(new Source(name, words));
			return sources;
		}
	}
}

namespace Crosstales.BWF.Provider
{
	using Crosstales.BWF.Model;

	/// <summary>A provider placed in a scene; its sources come from the word list file.</summary>
	public class BadWordProviderText : MonoBehaviour
	{
		List<Source> sources;

		public List<Source> Sources
		{
			get
			{
				if (sources == null)
					sources = global::BadWordFilter.WordListReader.Read(Config.WordListPath);
				return sources;
			}
		}
	}
}

namespace Crosstales.BWF.Manager
{
	using Crosstales.BWF.Provider;

	public static class BadWordManager
	{
		/// <summary>
		/// True when a word of the text (letters between other characters, case-insensitive) is a
		/// bad word of one of the named sources of the providers in the scene; null sources = all.
		/// </summary>
		public static bool Contains(string text, IEnumerable<string> sources = null)
		{
			if (string.IsNullOrEmpty(text)) return false;
			var names = sources == null ? null : new HashSet<string>(sources);
			var words = UnityEngine.Object.FindObjectsOfType<BadWordProviderText>()
				.SelectMany(p => p.Sources)
				.Where(s => names == null || names.Contains(s.Name))
				.ToList();
			if (words.Count == 0) return false;
			return Regex.Split(text, @"[^\p{L}]+")
				.Where(w => w.Length > 0)
				.Any(w => words.Any(s => s.Words.Contains(w)));
		}
	}
}
