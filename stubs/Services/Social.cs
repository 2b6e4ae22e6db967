// Stands in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) as backed on
// the phone by Google Play Games: the local user signs in, achievements are recorded (kept in
// EngineHost.DataPath, as the games service keeps them), and the achievements screen lists them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null) EngineHost.Call(() => callback(true));
			}
		}

		static LocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		/// <summary>progress 100 unlocks the achievement; a signed-out user gets false.</summary>
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated && !string.IsNullOrEmpty(achievementID);
			if (ok && progress >= 100.0)
				Stubs.Services.AchievementsStandIn.Unlock(achievementID);
			if (callback != null) EngineHost.Call(() => callback(ok));
		}

		public static void ShowAchievementsUI()
		{
			var ids = Stubs.Services.AchievementsStandIn.Unlocked;
			EngineHost.Say("achievements screen: " + (ids.Count == 0 ? "(none)" : string.Join(", ", ids)));
		}

		internal static void SignOut() { user.authenticated = false; }
	}
}

namespace Stubs.Services
{
	/// <summary>The games service's record of unlocked achievements, one id a line in DataPath.</summary>
	public static class AchievementsStandIn
	{
		static readonly List<string> unlocked = new List<string>();

		static string FilePath { get { return Path.Combine(UnityEngine.EngineHost.DataPath, "achievements.txt"); } }

		public static IReadOnlyList<string> Unlocked { get { return unlocked.AsReadOnly(); } }

		internal static void Load()
		{
			unlocked.Clear();
			UnityEngine.Social.SignOut();
			if (File.Exists(FilePath))
				unlocked.AddRange(File.ReadAllLines(FilePath).Where(x => x.Length > 0));
		}

		internal static void Unlock(string id)
		{
			if (unlocked.Contains(id)) return;
			unlocked.Add(id);
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, unlocked);
			UnityEngine.EngineHost.Say("achievement unlocked: " + id);
		}
	}
}
