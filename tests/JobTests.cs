// jobs.md 10, 18, 19, 21: one short test each, driven through the host's commands.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class JobTests
	{
		const string Answers = "Canvas/GamePanel/QuestionPanel/Answers/Answer";

		static int Count(string text, string part)
		{
			return Regex.Matches(text, Regex.Escape(part)).Count;
		}

		static float Number(string output)
		{
			var m = Regex.Matches(output, @"= (-?[0-9.]+)").Cast<Match>().Last();
			return float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		// Job 10: a 50/50 lifeline disables two wrong answers, once per question.
		[Fact]
		public void FiftyFiftyLifelineDisablesTwoWrongAnswers()
		{
			using (var play = new Play())
			{
				var output = play.QuickGame();
				Assert.Equal("Game", play.Scene);
				output += play.Do("tap LifeLineManager.AddLifeLine L5050", "tap LifeLineManager.AddLifeLine L5050",
					"click Canvas/GamePanel/LifeLines/LifeLine0");
				var shown = play.Do("show " + Answers + "0", "show " + Answers + "1", "show " + Answers + "2", "show " + Answers + "3");
				Assert.Equal(2, Count(shown, "interactable=False"));
				// used once per question: the second one stays
				output += play.Do("click Canvas/GamePanel/LifeLines/LifeLine0", "get LifeLineManager.LifeLines");
				Assert.Equal(2, Count(play.Do("show " + Answers + "0", "show " + Answers + "1", "show " + Answers + "2", "show " + Answers + "3"), "interactable=False"));
				Assert.Contains("LifeLines = [{LifeLine=L5050}]", output);
				Play.NoExceptions(output);
			}
		}

		// Job 18: a panel opens and closes; back pops the history and asks before leaving the app.
		[Fact]
		public void MenusAndBackButton()
		{
			using (var play = new Play())
			{
				var output = play.Register();
				Assert.Equal("Game", play.Scene);
				Assert.Contains("active=True", play.Do("tap PanelManager.ShowPurchasePanel", "show Canvas/PurchasePanel"));
				output += play.Do("key Escape");
				Assert.Contains("active=False", play.Do("show Canvas/PurchasePanel"));
				Assert.Contains("active=True", play.Do("show Canvas/MainMenuPanel"));
				output += play.Do("key Escape");
				Assert.Contains("active=True", play.Do("show Canvas/ExitAppPanel"));
				output += play.Do("tap PanelManager.HideExitAppPanel");
				Assert.Contains("active=False", play.Do("show Canvas/ExitAppPanel"));
				Play.NoExceptions(output);
			}
		}

		// Job 19: a short pause in a question moves its timer on; a long one restarts the scene.
		[Fact]
		public void PauseMovesTimerOnOrRestarts()
		{
			using (var play = new Play())
			{
				var output = play.QuickGame();
				var before = Number(play.Do("get QuestionManager.Timer"));
				output += play.Do("pause 2");
				var after = Number(play.Do("get QuestionManager.Timer"));
				Assert.InRange(after - before, 1.9f, 2.5f);
				var restart = play.Do("set GameManager.RestartsAfterOnPause 1", "pause 1.5");
				Assert.Contains("scene Game", restart);
				Assert.Contains("active=False", play.Do("show Canvas/GamePanel"));
				output += restart;
				Play.NoExceptions(output);
			}
		}

		// Job 21: small scene parts.
		[Fact]
		public void SmallSceneParts()
		{
			using (var play = new Play())
			{
				// status bars light bottom first, then middle
				var output = play.Do("add InternetAnimation", "wait 0.1");
				Assert.Contains("active=True", play.Do("show InternetAnimation/bottom"));
				Assert.Contains("active=False", play.Do("show InternetAnimation/top"));
				output += play.Do("wait 0.25");
				Assert.Contains("active=True", play.Do("show InternetAnimation/middle"));

				// rings spawn every third of a second; each grows and fades in a second, then its RippleImage goes
				output += play.Do("add RippleEffect", "wait 1.2");
				var rings = EngineHost.FindPath("RippleEffect/Panel").transform.childCount;
				Assert.InRange(rings, 3, 6);
				Assert.DoesNotContain("RippleImage", play.Do("show RippleEffect/Panel/#0"));
				Assert.Contains("RippleImage", play.Do("show RippleEffect/Panel/#" + (rings - 1)));

				// pref values read back, then wiped by Reset
				PlayerPrefs.SetString("PlayerUsername", "bob");
				PlayerPrefs.SetInt("PlayerAvatar", 7);
				output += play.Do("add GetPlayerPrefValue", "set GetPlayerPrefValue.prefstring PlayerUsername", "set GetPlayerPrefValue.prefInt PlayerAvatar");
				Assert.Contains("= $bob$  $7$", play.Do("tap GetPlayerPrefValue.GetValue", "get GetPlayerPrefValue.val"));
				output += play.Do("add Reset");
				Assert.Contains("= $$  $0$", play.Do("tap GetPlayerPrefValue.GetValue", "get GetPlayerPrefValue.val"));

				// a request calls Success, or Fail when no server answers
				string result = null;
				var runner = new GameObject("Requests").AddComponent<GetPlayerPrefValue>();
				runner.StartCoroutine(RequestManager.StartRequest(new RequestModel("http://game-server.example/category.php",
					new System.Collections.Generic.Dictionary<string, string> { { "Json", "Json" } }, () => result = "success", () => result = "fail", ParamType.FORM)));
				output += play.Do("wait 0.2");
				Assert.Equal("success", result);
				runner.StartCoroutine(RequestManager.StartRequest(new RequestModel("http://nowhere.invalid/x.php",
					new System.Collections.Generic.Dictionary<string, string>(), () => result = "success", () => result = "fail", ParamType.FORM)));
				output += play.Do("wait 0.2");
				Assert.Equal("fail", result);
				Play.NoExceptions(output);
			}
		}
	}
}
