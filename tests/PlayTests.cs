// Quick game, venue contest by code (contest not found, lobby leaderboard, category image), and the
// venue screen with its list and images, driven through the host's commands.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs.Server;
using Xunit;

namespace Tests
{
	public class PlayTests
	{
		const string Question = "Canvas/GamePanel/QuestionPanel/";
		const string Categories = "Canvas/WaitPanel/CategoryPanel/ButtonsPanel/ItemsPanel/#";
		const string Venues = "Canvas/SessionSetupPanel/VenueSelectPanel/VenueDropdown/DropDown";

		static string FindContest(Play play, string code)
		{
			return play.Do("tap PanelManager.ShowStartPanel", "wait 1", "type Canvas/SessionSetupPanel/ContestCode " + code,
				"tap SessionManager.FindSession", "wait 1");
		}

		// Quick game: questions one by one with a timer; a right answer scores once by the time left, even
		// late; the game over shows the score and the new high score. Venue images stay hidden.
		[Fact]
		public void QuickGameScoresRightAnswerOnceThenNewHighScore()
		{
			using (var play = new Play())
			{
				var output = play.QuickGame();
				Assert.Equal("1/10", play.Shown(Question + "QuestionCountText"));
				Assert.Contains("active=False", play.Do("show Canvas/GamePanel/InGameBanner"));
				var score = 20 + (int)(17f - Play.Number(play.Do("get QuestionManager.Timer"))) * 3;
				output += play.AnswerRight() + play.Do("wait 1");
				Assert.Contains("Score = " + score + "\n", play.Do("get StatsManager.Score"));
				output += play.Do("wait 2");
				Assert.Equal("2/10", play.Shown(Question + "QuestionCountText"));
				// the timer bar fills over 15 s; at 17 s the next question comes
				output += play.Do("wait 8");
				Assert.InRange(Play.Number(play.Do("show " + Question + "QuestionTimer").Replace("value=", "= ")), 55f, 80f);
				Assert.Equal("2/10", play.Shown(Question + "QuestionCountText"));
				output += play.Do("wait 10");
				Assert.Equal("3/10", play.Shown(Question + "QuestionCountText"));
				// a right answer in the 2 s before the 15 s mark scores once, not again at 15 s
				var timer = Play.Number(play.Do("get QuestionManager.Timer"));
				output += play.Do("wait " + (13.9f - timer).ToString(System.Globalization.CultureInfo.InvariantCulture));
				score += 20 + (int)(17f - Play.Number(play.Do("get QuestionManager.Timer"))) * 3;
				output += play.AnswerRight() + play.Do("wait 1.5");
				Assert.Contains("Score = " + score + "\n", play.Do("get StatsManager.Score"));
				output += play.Do("wait 150");
				Assert.Equal("Score: " + score, play.Shown("Canvas/GameoverPanel/SinglePlayerGameOver/SPScoreText"));
				Assert.Equal("You just set a new high score!", play.Shown("Canvas/GameoverPanel/SinglePlayerGameOver/HighestText"));
				Assert.Equal("2 correct answers", play.Shown("Canvas/GameoverPanel/SinglePlayerGameOver/AnsweredText"));
				Play.NoExceptions(output);
			}
		}

		// Contest by code: a contest found by its code; two category votes sent and the third refused; voting
		// closes and the questions start when the 30 s countdown ends; after the third question a
		// lobby with the session leaderboard; game over; stars and XP awarded.
		[Fact]
		public void VenueContestByCodeToStarsAndXp()
		{
			using (var play = new Play())
			{
				var output = play.Register() + FindContest(play, "1234");
				Assert.Contains("= 1234-0", play.Do("get SessionManager.SessionId"));
				Assert.Equal("Trivia Starts In", play.Shown("Canvas/WaitPanel/TimerPanel/WaitText"));
				output += play.Do("click " + Categories + "0", "click " + Categories + "2");
				Assert.Contains("can't click", play.Do("click " + Categories + "3"));
				Assert.Contains("\"votes\":{\"alice1\":[\"History\",\"Sport\"]}", File.ReadAllText(WebServers.StatePath));

				output += play.Do("wait 26");
				Assert.Equal("Voting is now closed!", play.Shown("Canvas/WaitPanel/CategoryPanel/CatText"));
				Assert.Contains("active=False", play.Do("show Canvas/GamePanel"));
				output += play.Do("wait 4");
				Assert.Equal("1/9", play.Shown(Question + "QuestionCountText"));
				Assert.Contains("sprite=http://venue.example/images/venue/venue101.png", play.Do("show Canvas/GamePanel/InGameBanner"));
				// the question's image, else its category's
				var category = Regex.Match(play.Do("get QuestionManager.GetCurrentQuestion"), @"Category=(\w+)").Groups[1].Value;
				Assert.Matches(@"sprite=http://\S+/(q\d+|" + category + @")\.png ", play.Do("show " + Question + "CategoryImage"));
				output += play.AnswerRight();

				// questions 1-3 end at 81 s: the lobby shows the session's board with the player's row
				output += play.Do("wait 57");
				var score = Regex.Match(play.Do("get StatsManager.Score"), @"= (\d+)").Groups[1].Value;
				Assert.NotEqual("0", score);
				var lobby = play.Do("get GameManager.GameState", "screen");
				Assert.Contains("= Lobby", lobby);
				Assert.Contains("SessionLBPanel/LeaderboardPanel/ItemsPanel/GlobalLBRow(Clone)/Name: alice1", lobby);
				Assert.Contains("SessionLBPanel/PlayerInfoPanel/Score: " + score, lobby);

				// nine questions and two lobbies end at 213 s
				output += play.Do("wait 135");
				Assert.Contains("= GameOver", play.Do("get GameManager.GameState"));
				Assert.Contains("active=True", play.Do("show Canvas/GameoverPanel/SessionLBPanel"));
				output += play.Do("tap PanelManager.ShowAdPanel true", "tap GameManager.GetAdPreference false", "wait 2");
				Assert.Equal("+30", play.Shown("Canvas/XPPanel/EndGameRewardXPText"));
				Assert.Equal("+1", play.Shown("Canvas/XPPanel/StarText"));
				Assert.Equal("1", play.Shown("Canvas/MainMenuPanel/StarsText"));
				Assert.Contains("= 30", play.Do("get StatsManager.ExperiencePoints"));
				Assert.Contains("\"venueId\":\"101\",\"total\":1", File.ReadAllText(WebServers.StatePath));
				// the server's clock ran with the game's: 230 s on, the code finds the contest's next round
				output += FindContest(play, "1234");
				Assert.Contains("= 1234-1", play.Do("get SessionManager.SessionId"));
				Play.NoExceptions(output);
			}
		}

		// Venue screen without a beacon venue: no contest is looked up; the venue screen lists the fetched
		// venues with the home venue chosen at registration selected, and back leaves it.
		[Fact]
		public void VenueScreenListsVenuesWithHomeVenueSelected()
		{
			using (var play = new Play())
			{
				var output = play.Register(homeVenue: 1) + play.Do("tap PanelManager.ShowStartPanel", "wait 1");
				Assert.Contains("= null", play.Do("get LocationManager.activeVenue"));
				Assert.Contains("active=False", play.Do("show Canvas/WaitPanel"));
				Assert.Contains("active=True", play.Do("show Canvas/SessionSetupPanel/VenueSelectPanel"));
				Assert.Contains("active=False", play.Do("show Canvas/SessionSetupPanel/VenueWaitPanel"));
				var names = Enumerable.Range(0, 3).Select(i => play.Shown(Venues + "/MenuViewport/Items/#" + i + "/Value"));
				Assert.Equal(new[] { "The Red Lion", "Harbour Bar", "Quiz Cellar" }, names);
				Assert.Equal("Harbour Bar", play.Shown(Venues));
				Assert.Equal("Select Venue", play.Shown(Venues + "/Placeholder"));
				Assert.Contains("-> True", play.Do("tap VenueManager.IsVenueValid"));

				// back returns to the main menu; a second opening lists each venue once
				output += play.Do("tap PanelManager.BackFromSessionSetupPanel");
				Assert.Contains("active=False", play.Do("show Canvas/SessionSetupPanel"));
				Assert.Contains("MainMenuPanel", play.Do("get PanelManager.CurrentPanel"));
				output += play.Do("tap PanelManager.ShowStartPanel", "wait 1", "click " + Venues + "/ShowMenuButton");
				Assert.Contains("no object", play.Do("show " + Venues + "/MenuViewport/Items/#3"));
				output += play.Do("click " + Venues + "/MenuViewport/Items/#2");
				Assert.Equal("Quiz Cellar", play.Shown(Venues));
				Play.NoExceptions(output);
			}
		}

		// A code that is not a contest's shows "Unable to find a contest"; a code of the wrong
		// form looks nothing up.
		[Fact]
		public void ContestNotFound()
		{
			using (var play = new Play())
			{
				var output = play.Register() + FindContest(play, "12");
				Assert.Contains("active=False", play.Do("show Canvas/WaitPanel"));
				Assert.Contains("active=True", play.Do("show Canvas/SessionSetupPanel"));
				output += play.Do("type Canvas/SessionSetupPanel/ContestCode 9999", "tap SessionManager.FindSession", "wait 1");
				Assert.Equal("Unable to find a contest", play.Shown("Canvas/WaitPanel/TimerPanel/WaitText"));
				Assert.Contains("active=True", play.Do("show Canvas/WaitPanel/SessionNotFound"));
				Assert.Contains("active=False", play.Do("show Canvas/WaitPanel/SessionFound"));
				Assert.DoesNotContain("9999", File.ReadAllText(WebServers.StatePath));
				Play.NoExceptions(output);
			}
		}
	}
}
