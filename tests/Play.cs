// Test helper: a fresh data folder (the phone's storage) and a host session on it, per test; the
// engine's state is static, so the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class Play : IDisposable
	{
		public string DataFolder { get; private set; }

		public HostSession Session { get; private set; }

		public Play(string dataFolder = null)
		{
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
			Session = new HostSession(DataFolder);
		}

		/// <summary>Runs the commands in turn; returns everything they printed.</summary>
		public string Do(params string[] commands)
		{
			var all = new StringBuilder();
			foreach (var command in commands)
				all.Append(Session.Run(command));
			return all.ToString();
		}

		public string Scene
		{
			get { return EngineHost.ActiveSceneName; }
		}

		/// <summary>A second start of the host on the same phone storage.</summary>
		public Play Restart()
		{
			return new Play(DataFolder) { keep = true };
		}

		bool keep;

		public void Dispose()
		{
			if (keep)
				return;
			try
			{
				Directory.Delete(DataFolder, true);
			}
			catch (IOException)
			{
			}
		}

		public const string Form = "Canvas/ProfilePanel/RegisterPanel/InputPanel/TextInputPanel/";

		/// <summary>Registers a new player through the login scene's form (avatar, home venue: list positions); the Game scene opens.</summary>
		public string Register(string username = "alice1", string email = "alice@example.com", int avatar = 0, int homeVenue = 0)
		{
			return Do("wait 3",
				"tap Loader.LoadRegisterPage",
				"wait 1",
				"type " + Form + "Name Alice",
				"type " + Form + "Username " + username,
				"type " + Form + "Email " + email,
				"type " + Form + "Password secret1",
				"click " + Form + "HomeVenue/DropDown/ShowMenuButton",
				"click " + Form + "HomeVenue/DropDown/MenuViewport/Items/#" + homeVenue,
				"tap AvatarManager.ShowAvatarPanel",
				"click Canvas/ProfilePanel/AvatarPanel/Scrollable/AvatarItems/#" + avatar + "/AvatarButton",
				"tap AvatarManager.SubmitAvatar",
				"tap RegisterPlayer.SubmitForm",
				"wait 2");
		}

		/// <summary>A registered player in the Game scene, with a quick game's first question up.</summary>
		public string QuickGame()
		{
			return Register() + Do("tap GameManager.StartQuickGame", "wait 1");
		}

		public static void NoExceptions(string output)
		{
			Assert.DoesNotContain("EXCEPTION", output);
		}
	}
}
