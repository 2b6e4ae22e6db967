// Stands in for the phone's share sheet (the native share plugin a game calls with a file and a
// text): each share is recorded and reported to the host as "share: <text>".
using System.Collections.Generic;
using System.Linq;

public class NativeShare
{
	readonly List<string> files = new List<string>();
	string text = string.Empty;

	public NativeShare AddFile(string filePath)
	{
		files.Add(filePath);
		return this;
	}

	public NativeShare SetText(string text)
	{
		this.text = text ?? string.Empty;
		return this;
	}

	public void Share()
	{
		Stubs.Services.ShareSheet.Record(text, files);
	}
}

namespace Stubs.Services
{
	public static class ShareSheet
	{
		public class Entry
		{
			public string Text;
			public List<string> Files;   // full paths of the shared files (e.g. the screenshot PNG)
		}

		/// <summary>What was shared in this run, in order (for tests).</summary>
		public static readonly List<Entry> Shares = new List<Entry>();

		internal static void Reset() { Shares.Clear(); }

		internal static void Record(string text, IEnumerable<string> files)
		{
			Shares.Add(new Entry { Text = text, Files = files.ToList() });
			UnityEngine.EngineHost.Say("share: " + text);
		}
	}
}
