// Lifelines, menus and the back button, pause and resume, and the small scene parts, driven
// through the host's commands.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class JobTests
	{
		const string Question = "Canvas/GamePanel/QuestionPanel/";
		const string LifeLine = "Canvas/GamePanel/LifeLines/LifeLine0";

		/// <summary>Lets game time pass in half seconds until the command prints that text.</summary>
		static void WaitFor(Play play, string command, string text, float seconds = 60f)
		{
			for (float t = 0; !play.Do(command).Contains(text); t += 0.5f)
			{
				Assert.True(t < seconds, "no \"" + text + "\" from " + command);
				play.Do("wait 0.5");
			}
		}

		/// <summary>A registered player in the venue contest of code 1234, its first question up.</summary>
		static string Contest(Play play)
		{
			var output = play.Register() + play.Do("tap PanelManager.ShowStartPanel",
				"type Canvas/SessionSetupPanel/ContestCode 1234", "tap SessionManager.FindSession");
			WaitFor(play, "get GameManager.GameState", "= Playing");
			return output;
		}

		// Lifelines: 50/50 disables two wrong answers; one lifeline per question; swap shows the reserve
		// question; each use is saved; a right bonus answer gives one.
		[Fact]
		public void Lifelines()
		{
			using (var play = new Play())
			{
				var output = Contest(play);
				var answer = Regex.Match(play.Do("get QuestionManager.GetCurrentQuestion"), "Answer=(.*?), IsBonus").Groups[1].Value;
				output += play.Do("tap LifeLineManager.AddLifeLine L5050", "tap LifeLineManager.AddLifeLine LSWAP", "click " + LifeLine);
				var off = Enumerable.Range(0, 4).Where(i => play.Do("show " + Question + "Answers/Answer" + i).Contains("interactable=False")).ToList();
				Assert.Equal(2, off.Count);
				Assert.DoesNotContain(off, i => play.Shown(Question + "Answers/Answer" + i + "/Text") == answer);
				// the swap now in slot 0 waits for the next question
				var text = play.Shown(Question + "QuestionText");
				output += play.Do("click " + LifeLine);
				Assert.Equal(text, play.Shown(Question + "QuestionText"));
				Assert.Contains("LifeLines = [{LifeLine=LSWAP}]", play.Do("get LifeLineManager.LifeLines"));
				Assert.Equal("[{\"LifeLine\":2}]", Stubs.GameSparksBackend.GetPlayerData("alice1").GetString("LifeLines"));

				WaitFor(play, "show " + Question + "QuestionCountText", "\"2/");
				output += play.Do("click " + LifeLine);
				var reserve = Regex.Matches(play.Do("get QuestionManager.questionList"), "QuestionText=(.*?), Category=").Cast<Match>().Last().Groups[1].Value;
				Assert.Equal(reserve, play.Shown(Question + "QuestionText"));
				Assert.Equal("[]", Stubs.GameSparksBackend.GetPlayerData("alice1").GetString("LifeLines"));

				// a bonus question answered right
				WaitFor(play, "show " + Question + "QuestionCountText", "\"3/");
				WaitFor(play, "get QuestionManager.GetCurrentQuestion", "IsBonus=True", 80);
				answer = Regex.Match(play.Do("get QuestionManager.GetCurrentQuestion"), "Answer=(.*?), IsBonus").Groups[1].Value;
				var right = Enumerable.Range(0, 4).First(i => play.Shown(Question + "Answers/Answer" + i + "/Text") == answer);
				output += play.Do("click " + Question + "Answers/Answer" + right, "wait 15");
				Assert.Matches(@"LifeLines = \[\{LifeLine=(L5050|LSWAP)\}\]", play.Do("get LifeLineManager.LifeLines"));
				Play.NoExceptions(output);
			}
		}

		// Menus: back pops the history; it asks before leaving the app or a game.
		[Fact]
		public void MenusAndBackButton()
		{
			using (var play = new Play())
			{
				var output = play.Register();
				output += play.Do("tap PanelManager.ShowStarsPanel", "tap PanelManager.ShowRewardsPanel", "key Escape");
				Assert.Contains("active=False", play.Do("show Canvas/RewardsPanel"));
				Assert.Contains("active=True", play.Do("show Canvas/StarsPanel"));
				output += play.Do("key Escape");
				Assert.Contains("active=False", play.Do("show Canvas/StarsPanel"));
				Assert.Contains("MainMenuPanel", play.Do("get PanelManager.CurrentPanel"));

				// on the main menu: the exit question, which back leaves up; "no" closes it, "yes" quits
				output += play.Do("key Escape", "key Escape");
				Assert.Contains("active=True", play.Do("show Canvas/ExitAppPanel"));
				output += play.Do("tap PanelManager.HideExitAppPanel");
				Assert.Contains("active=False", play.Do("show Canvas/ExitAppPanel"));
				Assert.Contains("Application quit", play.Do("tap GameManager.ExitGame"));

				// in a game: the exit-game question, and "no" goes back to the game
				output += play.Do("tap GameManager.StartQuickGame", "wait 1", "key Escape", "key Escape");
				Assert.Contains("active=True", play.Do("show Canvas/ExitGamePanel"));
				output += play.Do("tap PanelManager.HideExitGamePanel");
				Assert.Contains("active=False", play.Do("show Canvas/ExitGamePanel"));
				Assert.Contains("active=True", play.Do("show Canvas/GamePanel"));
				Play.NoExceptions(output);
			}
		}

		// Pause: a pause at the menu changes nothing; in a question or a lobby the timers move on by
		// the time away; a pause longer than RestartsAfterOnPause restarts the scene.
		[Fact]
		public void PauseAndResume()
		{
			using (var play = new Play())
			{
				var output = play.Register();
				var menu = play.Do("pause 0.5");
				Assert.DoesNotContain("scene", menu);
				output += menu + Contest(play);

				var before = Play.Number(play.Do("get QuestionManager.Timer"));
				output += play.Do("pause 1");
				Assert.InRange(Play.Number(play.Do("get QuestionManager.Timer")) - before, 0.9f, 1.4f);

				// away after the 15 s check, even past the question's end, the answer counts
				// once; the next question is still checked at its 15 s
				output += play.AnswerRight() + play.Do("wait " + (15.5f - Play.Number(play.Do("get QuestionManager.Timer"))).ToString(System.Globalization.CultureInfo.InvariantCulture), "pause 1");
				Assert.Equal(1, Play.Number(play.Do("get QuestionManager.RightCount")));
				output += play.Do("pause 3");
				Assert.Equal(1, Play.Number(play.Do("get QuestionManager.RightCount")));
				output += play.AnswerRight();
				WaitFor(play, "show " + Question + "QuestionCountText", "\"3/");
				Assert.Equal(2, Play.Number(play.Do("get QuestionManager.RightCount")));

				// the lobby after the third question: 2 s away with 1 s left starts question 4 at about 1 s
				WaitFor(play, "get GameManager.GameState", "= Lobby");
				output += play.Do("wait " + (Play.Number(play.Do("get GameManager.lobbyTimer")) - 1f).ToString(System.Globalization.CultureInfo.InvariantCulture), "pause 2");
				Assert.Contains("\"4/", play.Do("show " + Question + "QuestionCountText"));
				Assert.InRange(Play.Number(play.Do("get QuestionManager.Timer")), 0.8f, 1.5f);

				var restart = play.Do("set GameManager.RestartsAfterOnPause 1", "pause 1.5");
				Assert.Contains("scene Game", restart);
				Assert.Contains("active=False", play.Do("show Canvas/GamePanel"));
				Play.NoExceptions(output + restart);
			}
		}

		// Small scene parts.
		[Fact]
		public void SmallSceneParts()
		{
			using (var play = new Play())
			{
				// status bars light in turn: bottom, middle, top
				var output = play.Do("add InternetAnimation", "wait 0.1");
				Assert.Contains("active=True", play.Do("show InternetAnimation/bottom"));
				Assert.Contains("active=False", play.Do("show InternetAnimation/middle"));
				output += play.Do("wait 0.25");
				Assert.Contains("active=True", play.Do("show InternetAnimation/middle"));
				Assert.Contains("active=False", play.Do("show InternetAnimation/top"));
				output += play.Do("wait 0.25");
				Assert.Contains("active=True", play.Do("show InternetAnimation/top"));

				// a ring every third of a second; each grows and fades out in a second, then goes
				output += play.Do("add RippleEffect", "wait 1.2");
				var panel = EngineHost.FindPath("RippleEffect/Panel").transform;
				Assert.InRange(panel.childCount, 2, 4);
				Assert.Contains("RippleImage", play.Do("show RippleEffect/Panel/#0"));
				Assert.InRange(Kit.Find<Image>(panel.GetChild(0).gameObject).color.a, 0.01f, 0.3f);
				var last = panel.GetChild(panel.childCount - 1).gameObject;
				Assert.Contains("RippleImage", play.Do("show RippleEffect/Panel/#" + (panel.childCount - 1)));
				Assert.InRange(Kit.Find<Image>(last).color.a, 0.05f, 0.99f);
				output += play.Do("wait 2");
				Assert.InRange(panel.childCount, 2, 4);

				// the Game scene's pref reader, then Reset wipes the prefs
				output += play.Register(avatar: 4);
				Assert.Contains("= $alice1$  $8$", play.Do("tap GetPlayerPrefValue.GetValue", "get GetPlayerPrefValue.val"));
				output += play.Do("add Reset");
				Assert.Contains("= $$  $0$", play.Do("tap GetPlayerPrefValue.GetValue", "get GetPlayerPrefValue.val"));

				// a request calls Success, or Fail when no server answers
				var results = new List<string>();
				var runner = (MonoBehaviour)Kit.Live(typeof(GameManager));
				runner.StartCoroutine(RequestManager.StartRequest(new RequestModel("http://game-server.example/category.php",
					new Dictionary<string, string> { { "Json", "Json" } }, () => results.Add("success"), () => results.Add("fail"), ParamType.FORM)));
				runner.StartCoroutine(RequestManager.StartRequest(new RequestModel("http://nowhere.invalid/x.php",
					new Dictionary<string, string>(), () => results.Add("success"), () => results.Add("fail"), ParamType.FORM)));
				output += play.Do("wait 0.2");
				Assert.Equal(new[] { "success", "fail" }, results);
				Assert.Contains("active=False", play.Do("show Canvas/LoadingPanel"));
				Play.NoExceptions(output);
			}
		}
	}
}
