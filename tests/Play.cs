// Test helper: a fresh data folder (the phone's storage) and a host session on it, per test; the
// engine's state is static, so the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Host;
using Stubs.Server;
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

		const string Question = "Canvas/GamePanel/QuestionPanel/";

		/// <summary>The text="..." that `show path` prints for that object.</summary>
		public string Shown(string path)
		{
			return Regex.Match(Do("show " + path), "text=\"(.*)\"").Groups[1].Value;
		}

		/// <summary>Taps the option that the server's seed holds as the shown question's answer.</summary>
		public string AnswerRight()
		{
			var answer = WebServers.AnswerTo(Shown(Question + "QuestionText"));
			var option = Enumerable.Range(0, 4).Single(i => Shown(Question + "Answers/Answer" + i + "/Text") == answer);
			return Do("tap QuestionManager.SubmitAnswer " + option);
		}

		/// <summary>Starts a quick game and answers each question right, until game over.</summary>
		public string QuickGameRight()
		{
			var output = Do("tap GameManager.StartQuickGame", "wait 1");
			for (int i = 0; i < 20 && !Do("get GameManager.GameState").Contains("GameOver"); i++)
				output += AnswerRight() + Do("wait 3");
			return output;
		}

		/// <summary>The number a `get` (or "= "-style) line printed; the last one when there are several.</summary>
		public static float Number(string output)
		{
			var m = Regex.Matches(output, @"= (-?[0-9.]+)").Cast<Match>().Last();
			return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static void NoExceptions(string output)
		{
			Assert.DoesNotContain("EXCEPTION", output);
		}
	}
}
