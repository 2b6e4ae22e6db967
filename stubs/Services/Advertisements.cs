// Stands in for Unity Ads (UnityEngine.Advertisements): an ad is always ready, and Show plays it
// to its end: AdLength seconds later it reports "ad: played to its end" and calls back with
// ShowResult.Finished, as the real SDK does once its player closes.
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
		/// <summary>How long an ad plays, in seconds: a short video ad's length.</summary>
		public const float AdLength = 5f;

		/// <summary>Ads shown in this run (for tests).</summary>
		public static int Shown { get; private set; }

		public static bool IsReady() { return true; }

		public static void Show(ShowOptions options)
		{
			Shown++;
			var go = new GameObject("UnityAds");
			go.AddComponent<AdPlayer>().options = options;
			Object.DontDestroyOnLoad(go);
		}

		internal static void Reset() { Shown = 0; }
	}

	/// <summary>
	/// A hidden object made by Show that plays one ad: after AdLength seconds on the unscaled clock
	/// (an ad plays on even while the game has set timeScale to 0) it reports the ad's end, calls
	/// back through EngineHost.Call, so an exception there is reported like any other callback's,
	/// and destroys itself.
	/// </summary>
	public class AdPlayer : MonoBehaviour
	{
		internal ShowOptions options;
		float end = Time.unscaledTime + Advertisement.AdLength;

		void Update()
		{
			if (Time.unscaledTime < end)
				return;
			Destroy(gameObject);
			EngineHost.Say("ad: played to its end");
			if (options != null && options.resultCallback != null)
				EngineHost.Call(() => options.resultCallback(ShowResult.Finished));
		}
	}
}
