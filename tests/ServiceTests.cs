// Ads, store, XP boost, share and achievements: one short test each, driven through the host's
// commands.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs.Services;
using Xunit;

namespace Tests
{
	public class ServiceTests
	{
		const string Rows = "Canvas/PurchasePanel/ProductPanel/ProductItems/#";
		const string AdMessage = "Canvas/BonusAdPanel/OuterPanel/InnerPanel/Message";

		// XP reward: game over adds the game's XP (1 a right answer in a quick game) with the level
		// badge; a watched ad adds 30 more, shown on the reward screen.
		[Fact]
		public void XpRewardAndBonusAd()
		{
			using (var play = new Play())
			{
				var output = play.Register() + play.QuickGameRight();
				output += play.Do("tap PanelManager.ShowAdPanel true");
				Assert.Contains("text=\"<b>10 XP Earned</b>", play.Do("show " + AdMessage));
				// the ad, tapped at once, ends after the panel's 1.5 s XP count, which keeps its 30 XP
				output += play.Do("tap GameManager.GetAdPreference true", "wait 6");
				Assert.Contains("ad: played to its end", output);
				Assert.Contains("= 40", play.Do("get StatsManager.ExperiencePoints"));
				Assert.Contains("sprite=Badges/0", play.Do("show Canvas/BonusAdPanel/OuterPanel/InnerPanel/Badge"));
				Assert.Contains("sprite=Badges/0", play.Do("show Canvas/MainMenuPanel/LevelImage"));
				Assert.Contains("active=False", play.Do("show Canvas/BonusAdPanel"));
				var screen = play.Do("show Canvas/XPPanel", "screen");
				Assert.Contains("Canvas/XPPanel: active=True", screen);
				Assert.Contains("Canvas/XPPanel/EndGameRewardXPText: +10", screen);
				Assert.Contains("Canvas/XPPanel/AdBonusText: +30", screen);
				Play.NoExceptions(output);
			}
		}

		// XP reward's branches: an ad watched from the menu adds its XP without the reward screen; then,
		// after a game, ShowAdPanelAgain no longer offers the ad and goes to the reward screen.
		[Fact]
		public void AdFromMenuThenNotOfferedAgain()
		{
			using (var play = new Play())
			{
				var output = play.Register() + play.Do("tap PanelManager.ShowAdPanel false");
				Assert.Contains("text=\"<b>Current XP : 0</b>", play.Do("show " + AdMessage));
				output += play.Do("tap GameManager.GetAdPreference true", "wait 6");
				Assert.Contains("= 30", play.Do("get StatsManager.ExperiencePoints"));
				Assert.Contains("active=False", play.Do("show Canvas/XPPanel"));
				output += play.QuickGameRight() + play.Do("tap PanelManager.ShowAdPanelAgain true", "wait 1");
				Assert.Contains("active=False", play.Do("show Canvas/BonusAdPanel"));
				Assert.Contains("Canvas/XPPanel/AdBonusText: +30", play.Do("screen"));
				Assert.Equal(1, UnityEngine.Advertisements.Advertisement.Shown);
				Play.NoExceptions(output);
			}
		}

		// Store: a row for each catalogue product; unpaid, a purchase grants nothing; paid (set by
		// this test), each product grants its item.
		[Fact]
		public void StoreRowsUnpaidThenPaid()
		{
			using (var play = new Play())
			{
				var output = play.Register() + play.Do("tap PanelManager.ShowPurchasePanel");
				var screen = play.Do("screen");
				Assert.Contains(Rows + "0/Product/Description: Lifeline to Remove Two Answers", screen);
				Assert.Contains(Rows + "1/Product/Description: Lifeline to Swap Questions", screen);
				Assert.Contains(Rows + "2/Product/Description: Double XP Points for 30 minutes", screen);
				Assert.Contains(Rows + "2/Product/PurchaseButton/Price: $0.99", screen);
				var buyAll = new[] { "click " + Rows + "0/Product/PurchaseButton", "click " + Rows + "1/Product/PurchaseButton", "click " + Rows + "2/Product/PurchaseButton", "wait 1" };
				output += play.Do(buyAll);
				Assert.Contains("purchase: lifeline5050_quantity1 declined (store unpaid)", output);
				Assert.Contains("LifeLines = []", play.Do("get LifeLineManager.LifeLines"));
				Assert.Contains("= 1", play.Do("get StatsManager.GetBoost"));

				StoreStandIn.Paid = true;
				output += play.Do(buyAll);
				Assert.Equal(new[] { "lifeline5050_quantity1", "lifelineswap_quantity1", "xpboost_quantity1" }, StoreStandIn.Completed);
				Assert.Contains("LifeLines = [{LifeLine=L5050}, {LifeLine=LSWAP}]", play.Do("get LifeLineManager.LifeLines"));
				Assert.Contains("= 2", play.Do("get StatsManager.GetBoost"));
				Play.NoExceptions(output);
			}
		}

		// XP boost: a paid XP boost doubles the game's XP for 30 minutes, its timer on the main menu.
		[Fact]
		public void XpBoostDoublesXpWithTimer()
		{
			using (var play = new Play())
			{
				var output = play.Register();
				StoreStandIn.Paid = true;
				output += play.Do("tap PanelManager.ShowPurchasePanel", "click " + Rows + "2/Product/PurchaseButton", "wait 1", "key Escape");
				var menu = play.Do("show Canvas/MainMenuPanel/XPBoost/XPBoostTimerText", "show Canvas/MainMenuPanel/XPBoost/XPBoostMultiplierText");
				Assert.Matches("XPBoostTimerText: active=True text=\"(29:[0-5]?[0-9]|30:0)\"", menu);
				Assert.Contains("XPBoostMultiplierText: active=True text=\"x2\"", menu);
				Assert.Contains("\"XPBoostEndTime\":", play.Do("get GamesparksManager.GSProfile"));
				output += play.QuickGameRight() + play.Do("tap PanelManager.ShowAdPanel true", "wait 2");
				Assert.Contains("text=\"<b>20 XP Earned</b>", play.Do("show " + AdMessage));
				Assert.Contains("= 20", play.Do("get StatsManager.ExperiencePoints"));
				Play.NoExceptions(output);
			}
		}

		// Share score: after a venue contest's question, the share carries the venue and the score, with
		// the screenshot.
		[Fact]
		public void ShareScoreCarriesVenueAndScore()
		{
			using (var play = new Play())
			{
				var output = play.Register() + play.Do("tap PanelManager.ShowStartPanel", "wait 1",
					"type Canvas/SessionSetupPanel/ContestCode 1234", "tap SessionManager.FindSession", "wait 31");
				output += play.AnswerRight() + play.Do("wait 15");
				var score = Regex.Match(play.Do("get StatsManager.Score"), @"= (\d+)").Groups[1].Value;
				Assert.NotEqual("0", score);
				output += play.Do("tap GameManager.ShareScreenshot", "wait 0.1");
				Assert.Contains("share: I just played Smash Trivia at Red Lion and scored " + score + ".", output);
				Assert.True(File.Exists(ShareSheet.Shares.Single().Files.Single()));
				Play.NoExceptions(output);
			}
		}

		// Achievements: milestones unlock their achievements once; the achievements screen lists them,
		// also on the next start.
		[Fact]
		public void AchievementsUnlockedOnceAndListed()
		{
			using (var play = new Play())
			{
				var output = play.Register() + play.QuickGameRight();
				foreach (var id in new[] { "GOOD_START", "50_POINTS", "100_POINTS", "250_POINTS", "PLAYED_ONCE" })
					Assert.Single(Regex.Matches(output, "achievement unlocked: ACHIEVEMENT_ID_" + id + "\n"));
				var list = play.Do("tap PanelManager.ShowAchievementUI");
				Assert.Contains("achievements screen: ACHIEVEMENT_ID_GOOD_START, ACHIEVEMENT_ID_50_POINTS, ACHIEVEMENT_ID_100_POINTS", list);
				using (var again = play.Restart())
				{
					var next = again.Do("wait 3");
					Assert.Equal("Game", again.Scene);
					Assert.DoesNotContain("achievement unlocked", next);
					Assert.Equal(list, again.Do("tap PanelManager.ShowAchievementUI"));
					Play.NoExceptions(next);
				}
				Play.NoExceptions(output);
			}
		}
	}
}
