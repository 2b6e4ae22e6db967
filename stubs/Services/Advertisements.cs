// Stands in for Unity Ads (UnityEngine.Advertisements): an ad is always ready, and Show plays it
// to its end at once, reporting "ad: played" and calling back with ShowResult.Finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>Ads shown in this run (for tests).</summary>
		public static int Shown { get; private set; }

		public static bool IsReady() { return true; }

		public static void Show(ShowOptions options)
		{
			Shown++;
			EngineHost.Say("ad: played to its end");
			if (options != null && options.resultCallback != null)
				EngineHost.Call(() => options.resultCallback(ShowResult.Finished));
		}

		internal static void Reset() { Shown = 0; }
	}
}
