// Accounts on the GameSparks stand-in: register, log in, player data, global leaderboard and
// profile edit, with the taken-username, used-e-mail and wrong-password paths, driven through the
// host.
using System.Text.RegularExpressions;
using Stubs;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class AccountTests
	{
		const string Login = "Canvas/ProfilePanel/LoginPanel/InputPanel/";
		const string Menu = "Canvas/MainMenuPanel/";
		const string Info = "Canvas/InfoChangePanel/InfoPanel/InputPanel/ScrollablePanel/FieldsPanel/";

		/// <summary>A second player on the same phone's backend: the first one's saved login is wiped (`add Reset`), then the host starts again.</summary>
		static Play SecondPlayer(Play play)
		{
			play.Do("add Reset");
			return play.Restart();
		}

		// Register: bad fields are refused; a good form makes the account and opens Game with the
		// player's name, avatar and 3 passes.
		[Fact]
		public void RegisterNewPlayer()
		{
			using (var play = new Play())
			{
				var output = play.Do("wait 3", "tap Loader.LoadRegisterPage", "wait 1",
					"type " + Play.Form + "Email not-an-email", "type " + Play.Form + "Password abc", "tap RegisterPlayer.SubmitForm");
				var screen = play.Do("screen");
				Assert.Contains("Name/ErrorField: Name is required", screen);
				Assert.Contains("Email/ErrorField: Invalid Email", screen);
				Assert.Contains("Password/ErrorField: Invalid Password", screen);
				Assert.Contains("AvatarError: Avatar is required", screen);
				Assert.Equal("Login", play.Scene);

				output += play.Register("alice1", "alice@mail.my-site.info", 2);
				Assert.Equal("Game", play.Scene);
				Assert.True(GameSparksBackend.AccountExists("alice1"));
				Assert.True(GameSparksBackend.CheckPassword("alice1", "secret1"));
				Assert.Equal("alice@mail.my-site.info", GameSparksBackend.GetEmail("alice1"));
				screen = play.Do("screen");
				Assert.Contains(Menu + "Profile/MenuUsername: alice1", screen);
				Assert.Contains(Menu + "Profile/MenuName: alice", screen);
				Assert.Contains(Menu + "PassesText: 3 Passes Remaining", screen);
				Assert.Contains("sprite=Avatars/Avatar2", play.Do("show " + Menu + "Profile/MenuProfileImage"));
				Assert.Equal(2, GameSparksBackend.GetPlayerData("alice1").GetInt("PlayerAvatar"));
				Play.NoExceptions(output);
			}
		}

		// Register's refusals: an e-mail the rewards API knows, then a username GameSparks
		// has; neither makes an account nor leaves the login scene.
		[Fact]
		public void RegisterRefusesUsedEmailAndTakenUsername()
		{
			using (var first = new Play())
			{
				first.Register("alice1", "alice@example.com");
				using (var play = SecondPlayer(first))
				{
					var output = play.Register("bobby1", "existing@example.com");
					Assert.Contains("active=True text=\"This email already exists\"", play.Do("show " + Play.Form + "Email/ErrorField"));
					Assert.False(GameSparksBackend.AccountExists("bobby1"));

					output += play.Do("type " + Play.Form + "Username alice1", "type " + Play.Form + "Email bob@example.com",
						"tap RegisterPlayer.SubmitForm", "wait 2");
					Assert.Contains("text=\"Username already taken\"", play.Do("show " + Play.Form + "Username/ErrorField"));
					Assert.Contains("active=True", play.Do("show Canvas/ProfilePanel/RegisterPanel/InputPanel"));
					Assert.Equal("Login", play.Scene);
					Assert.Equal("alice@example.com", GameSparksBackend.GetEmail("alice1"));
					Assert.True(GameSparksBackend.CheckPassword("alice1", "secret1"));
					Play.NoExceptions(output);
				}
			}
		}

		// Log in: a wrong password is refused with an error, the right one opens Game, the
		// next start logs in by itself; a stale saved password falls back to the login screen.
		[Fact]
		public void LoginAndStayLoggedIn()
		{
			using (var first = new Play())
			{
				first.Register();
				using (var play = SecondPlayer(first))
				{
					var output = play.Do("wait 3");
					Assert.Equal("Login", play.Scene);
					output += play.Do("type " + Login + "Username alice1", "type " + Login + "Password wrong12", "tap LoginManager.SubmitLogin", "wait 1");
					Assert.Contains("text=\"Wrong username or password!\"", play.Do("show " + Login + "Password/ErrorField"));
					Assert.Equal("Login", play.Scene);

					output += play.Do("type " + Login + "Password secret1", "tap LoginManager.SubmitLogin", "wait 1");
					Assert.Equal("Game", play.Scene);
					Assert.Contains(Menu + "Profile/MenuUsername: alice1", play.Do("screen"));
					Assert.Equal("alice1", GameSparksBackend.LoggedInUserName);

					using (var again = play.Restart())
					{
						output += again.Do("wait 2");
						Assert.Equal("Game", again.Scene);
						Assert.Equal("alice1", GameSparksBackend.LoggedInUserName);

						// the phone still holds an old password: the automatic try fails, the login shows
						PlayerPrefs.SetString("Password", "oldpass1");
						using (var stale = again.Restart())
						{
							output += stale.Do("wait 3");
							Assert.Equal("Login", stale.Scene);
							Assert.Null(GameSparksBackend.LoggedInUserName);
							Assert.Contains("active=True", stale.Do("show Canvas/ProfilePanel"));
							Assert.False(PlayerPrefs.HasKey("Password"));

							// a saved Facebook login whose automatic try is cancelled: the register page still opens
							PlayerPrefs.SetString("Password", "FB");
							using (var social = stale.Restart())
								output += social.Do("wait 3", "tap Loader.LoadRegisterPage", "wait 1", "tap Loader.BackToLogin", "wait 1");
							Play.NoExceptions(output);
						}
					}
				}
			}
		}

		// Player data: after a new start, the Game scene shows the saved profile, XP bar and badge,
		// passes, stars, lifelines, login streak and rewards account.
		[Fact]
		public void PlayerDataLoadedAfterLogin()
		{
			using (var first = new Play())
			{
				var output = first.Register("alice1", "alice@example.com", 3);
				// the bonus ad's 30 XP (the ad plays 5 s) and two lifelines
				output += first.Do("tap PanelManager.ShowAdPanel false", "tap GameManager.GetAdPreference true", "wait 6",
					"tap LifeLineManager.AddLifeLine L5050", "tap LifeLineManager.AddLifeLine LSWAP");
				var saved = GameSparksBackend.GetPlayerData("alice1");
				Assert.Equal(30, saved.GetInt("PlayerXP"));

				using (var play = first.Restart())
				{
					output += play.Do("wait 3");
					Assert.Equal("Game", play.Scene);
					var screen = play.Do("screen");
					Assert.Contains(Menu + "Profile/MenuUsername: " + saved.GetString("PlayerUsername"), screen);
					Assert.Contains(Menu + "Profile/MenuName: " + saved.GetString("PlayerFirstName"), screen);
					Assert.Contains("sprite=Avatars/Avatar" + saved.GetInt("PlayerAvatar"), play.Do("show " + Menu + "Profile/MenuProfileImage"));
					Assert.Contains(Menu + "MainMenuXPText: " + saved.GetInt("PlayerXP") + "/600", screen);
					Assert.Contains("value=" + saved.GetInt("PlayerXP") * 100 / 600 + " ", play.Do("show " + Menu + "HomeScreenXPSlider"));
					Assert.Contains("sprite=Badges/" + saved.GetInt("PlayerLevel"), play.Do("show " + Menu + "LevelImage"));
					Assert.Contains(Menu + "PassesText: " + saved.GetInt("PlayerPasses") + " Passes Remaining", screen);
					Assert.Contains(Menu + "StarsText: 0", screen);
					Assert.Equal("[]", saved.GetString("VenueStars"));
					Assert.Contains("sprite=LifeLines/LifeLine5050", play.Do("show Canvas/GamePanel/LifeLines/LifeLine0"));
					Assert.Contains("sprite=LifeLines/LifeLineSwap", play.Do("show Canvas/GamePanel/LifeLines/LifeLine1"));
					Assert.Contains("= " + saved.GetInt("LoginDays"), play.Do("get StatsManager.LoginDays"));
					var rewardsId = Regex.Match(saved.GetString("RPModel"), "\"RPPlayerId\":\"(.*?)\"").Groups[1].Value;
					Assert.NotEmpty(rewardsId);
					Assert.Contains("RPPlayerId=" + rewardsId + ",", play.Do("get RewardsPlatform.RewardsProfile"));
					Play.NoExceptions(output);
				}
			}
		}

		// Global leaderboard: rows rank, "name (Llevel)", score from the saved scores, best first; the player's
		// own row below.
		[Fact]
		public void GlobalLeaderboard()
		{
			using (var first = new Play())
			{
				var output = first.Register("alice1", "alice@example.com");
				output += first.QuickGameRight();
				using (var play = SecondPlayer(first))
				{
					output += play.Register("bobby1", "bob@example.com");
					output += play.Do("tap GameManager.StartQuickGame", "wait 200", "tap GlobalLeaderBoardManager.ShowLeaderboard", "wait 1");
					var saved = GameSparksBackend.GetLeaderboard("GLOBAL_LB");
					Assert.Equal(2, saved.Count);
					Assert.StartsWith("1*alice1*", saved[0]);
					Assert.Equal("2*bobby1*0", saved[1]);
					var aliceScore = saved[0].Split('*')[2];
					Assert.NotEqual("0", aliceScore);

					var rows = play.Do("screen");
					const string Items = "Canvas/GlobalLBPanel/LeaderboardPanel/ItemsPanel/#";
					Assert.Contains(Items + "0/Rank: 1", rows);
					Assert.Contains(Items + "0/Name: alice1 (L0)", rows);
					Assert.Contains(Items + "0/Score: " + aliceScore, rows);
					Assert.Contains(Items + "1/Rank: 2", rows);
					Assert.Contains(Items + "1/Name: bobby1 (L0)", rows);
					Assert.Contains(Items + "1/Score: 0", rows);
					Assert.Contains("Canvas/GlobalLBPanel/PlayerInfoPanel/Rank: 2", rows);
					Assert.Contains("Canvas/GlobalLBPanel/PlayerInfoPanel/Name: bobby1 (L0)", rows);
					Assert.Contains("active=True", play.Do("show Canvas/GlobalLBPanel"));
					Play.NoExceptions(output);
				}
			}
		}

		// Edit profile: the form is filled from the profile; a bad field is reported; a change is saved
		// and shown; a username another player has is refused.
		[Fact]
		public void EditProfile()
		{
			using (var first = new Play())
			{
				first.Register("bobby", "bob@example.com");
				using (var play = SecondPlayer(first))
				{
					var output = play.Register("alicia", "alice@example.com");
					output += play.Do("tap PanelManager.ShowInfoChangePanel");
					var form = play.Do("screen");
					Assert.Contains(Info + "UserName/Field: alicia", form);
					Assert.Contains(Info + "FirstName/Field: alice", form);
					Assert.Contains(Info + "Email/Field: alice@example.com", form);

					output += play.Do("type " + Info + "LastName Smith", "type " + Info + "Age 7", "tap UserInfoChangeRegister.SubmitForm");
					Assert.Contains("text=\"Invalid Age\"", play.Do("show " + Info + "Age/ErrorField"));
					Assert.Contains("Some informaiton is not filled correctly.", play.Do("show Canvas/InfoChangePanel/InfoPanel/OverallErrorText"));
					Assert.False(GameSparksBackend.GetPlayerData("alicia").ContainsKey("PlayerLastName"));

					output += play.Do("type " + Info + "Age 31", "type " + Info + "MobileNumber 0123456789",
						"click " + Info + "Gender/DropDown/ShowMenuButton", "click " + Info + "Gender/DropDown/MenuViewport/Items/#1",
						"type " + Info + "UserName bobby", "tap UserInfoChangeRegister.SubmitForm", "wait 1");
					Assert.Contains("text=\"Username already taken\"", play.Do("show " + Info + "UserName/ErrorField"));
					Assert.True(GameSparksBackend.AccountExists("alicia"));

					output += play.Do("type " + Info + "UserName alicia2", "type " + Info + "Email alicia@mail.my-site.info", "tap UserInfoChangeRegister.SubmitForm", "wait 1");
					Assert.Contains("active=False", play.Do("show Canvas/InfoChangePanel"));
					Assert.Contains(Menu + "Profile/MenuUsername: alicia2", play.Do("screen"));
					Assert.True(GameSparksBackend.AccountExists("alicia2"));
					Assert.False(GameSparksBackend.AccountExists("alicia"));
					var saved = GameSparksBackend.GetPlayerData("alicia2");
					Assert.Equal("smith", saved.GetString("PlayerLastName"));
					Assert.Equal(31, saved.GetInt("PlayerAge"));
					Assert.Equal("Female", saved.GetString("PlayerGender"));
					Assert.Equal("0123456789", saved.GetString("PlayerNumber"));
					Assert.Equal("alicia@mail.my-site.info", saved.GetString("PlayerEmail"));
					Assert.Contains(Info + "Gender/DropDown: Female", play.Do("tap PanelManager.ShowInfoChangePanel", "screen"));
					Play.NoExceptions(output);
				}
			}
		}
	}
}
