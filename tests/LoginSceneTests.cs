// Forgot password, Facebook login with extra details and the link share, the beacon venue, and the
// profanity rule of the register and profile forms, through the host's commands.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Stubs;
using Stubs.Services;
using Xunit;

namespace Tests
{
	public class LoginSceneTests
	{
		const string Forgot = "Canvas/ProfilePanel/ForgotPasswordPanel/";
		const string LoginForm = "Canvas/ProfilePanel/LoginPanel/InputPanel/";
		const string FBPanel = "Canvas/ProfilePanel/FBUsernameSelectorPanel";
		const string InfoForm = "Canvas/InfoChangePanel/InfoPanel/InputPanel/ScrollablePanel/FieldsPanel/";

		/// <summary>The security key of the newest mail to this address in MAIL_DIR (quoted-printable soft breaks undone).</summary>
		static string KeyFromMail(string mailDir, string to)
		{
			var mail = Directory.GetFiles(mailDir, "*.eml").Select(File.ReadAllText)
				.Where(text => text.Contains("X-Envelope-To: " + to + "\r\n")).LastOrDefault();
			Assert.True(mail != null, "no mail to " + to + " in " + mailDir);
			var body = mail.Replace("=\r\n", string.Empty).Replace("=\n", string.Empty);
			return Regex.Match(body, @"is : ([A-Z0-9]+)").Groups[1].Value;
		}

		// Forgot password: the key arrives by mail at the registered address; with it a new password is set and
		// logs in; an empty username or a wrong key is refused.
		[Fact]
		public void ForgotPasswordMailsKeyThatSetsNewPassword()
		{
			var mailDir = Environment.GetEnvironmentVariable("MAIL_DIR");
			Assert.True(!string.IsNullOrEmpty(mailDir) && Directory.Exists(mailDir),
				"the mail server stand-in is not running: eval \"$(sh stubs/mail/start.sh)\" before dotnet test");
			var email = "carol" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			using (var play = new Play())
			{
				var output = play.Register("carol7", email) + play.Do("add Reset");
				using (var again = play.Restart())
				{
					output += again.Do("wait 3", "tap ForgotPasswordHandler.ShowForgotPasswordPanel", "tap ForgotPasswordHandler.GenerateSecurityKey");
					Assert.Contains("text=\"Please enter a valid Username\"", again.Do("show " + Forgot + "UsernameError"));
					output += again.Do("type " + Forgot + "UsernameField carol7", "tap ForgotPasswordHandler.GenerateSecurityKey", "wait 1");
					Assert.Contains("Security Key was just sent to your registered e-mail " + email, again.Do("show " + Forgot + "MessagePanel/MailText"));
					var key = KeyFromMail(mailDir, email);
					Assert.Equal(8, key.Length);

					output += again.Do("type " + Forgot + "SecurityKey WRONGKEY", "type " + Forgot + "PasswordField newpass1", "tap ForgotPasswordHandler.ResetPassword", "wait 1");
					Assert.Contains("did not match", again.Do("show " + Forgot + "SecurityError"));
					Assert.True(GameSparksBackend.CheckPassword("carol7", "secret1"));

					output += again.Do("type " + Forgot + "SecurityKey " + key, "tap ForgotPasswordHandler.ResetPassword", "wait 1");
					Assert.Contains("active=False", again.Do("show " + Forgot.TrimEnd('/')));
					Assert.True(GameSparksBackend.CheckPassword("carol7", "newpass1"));
					output += again.Do("type " + LoginForm + "Username carol7", "type " + LoginForm + "Password newpass1", "tap LoginManager.SubmitLogin", "wait 2");
					Assert.Equal("Game", again.Scene);
					Play.NoExceptions(output);
				}
			}
		}

		// Facebook: without an account from the run the Facebook login is cancelled; with one, the new
		// social player picks a username and home venue and enters the game; the link share is made.
		[Fact]
		public void FacebookLoginWithExtraDetailsThenShare()
		{
			using (var play = new Play())
			{
				var output = play.Do("wait 3", "tap FacebookRegisterManager.OpenFBLoginUI", "wait 1");
				Assert.Contains("facebook login: cancelled", output);
				Assert.Contains("active=False", play.Do("show " + FBPanel));

				FacebookStandIn.SetAccount("fb42", "Dana Scully", "dana@example.com");
				output += play.Do("tap FacebookRegisterManager.OpenFBLoginUI", "wait 1");
				Assert.Contains("active=True", play.Do("show " + FBPanel));
				output += play.Do("type " + FBPanel + "/UserName dana42",
					"click " + FBPanel + "/HomeVenue/DropDown/ShowMenuButton",
					"click " + FBPanel + "/HomeVenue/DropDown/MenuViewport/Items/#1",
					"tap FacebookProfileManager.SubmitExtraDetails", "wait 3");
				Assert.Equal("Game", play.Scene);
				Assert.Contains("MenuUsername: dana42", play.Do("screen"));
				Assert.True(GameSparksBackend.AccountExists("dana42"));
				Assert.Equal("Harbour Bar", GameSparksBackend.GetPlayerData("dana42").GetString("PlayerHomeVenue"));

				output += play.Do("tap GameManager.FacebookShare", "wait 1");
				Assert.Contains("facebook share: http://game-server.example/", output);
				Assert.Single(FacebookStandIn.Shares);
				Play.NoExceptions(output);
			}
		}

		// Beacon venue: a beacon in the login scene makes its venue active and preselects it on the register
		// form; in the game another venue's beacon switches it, and the start panel finds its contest,
		// whose questions start once however often it is looked up.
		[Fact]
		public void BeaconVenueIsActivePreselectedAndItsContestFound()
		{
			using (var play = new Play())
			{
				var output = play.Do("wait 3", "beacon 0x0000000000a2");
				Assert.Contains("Vid=101, Vname=The Red Lion", play.Do("get LocationManager.activeVenue"));
				output += play.Do("tap Loader.LoadRegisterPage", "wait 1");
				Assert.Contains("text=\"The Red Lion\"", play.Do("show " + Play.Form + "HomeVenue/DropDown"));

				output += play.Register() + play.Do("beacon 0x0000000000b1");
				Assert.Equal("Game", play.Scene);
				Assert.Contains("Vid=102, Vname=Harbour Bar", play.Do("get LocationManager.activeVenue"));
				output += play.Do("tap PanelManager.ShowStartPanel", "wait 1");
				Assert.Contains("SessionId = 7777", play.Do("get SessionManager.SessionId"));
				Assert.Contains("active=True", play.Do("show Canvas/WaitPanel"));
				// leaving and looking the contest up again stops the first countdown: questions start once
				output += play.Do("tap GameManager.ExitQuiz", "wait 95");
				Assert.Equal("1/9", play.Shown("Canvas/GamePanel/QuestionPanel/QuestionCountText"));
				Play.NoExceptions(output);
			}
		}

		// Register and edit profile: a profane name or username is refused with "Keep it Clean Please";
		// e-mail and contest code skip the check.
		[Fact]
		public void ProfaneNamesRefusedButEmailAndContestCodeSkipTheCheck()
		{
			using (var play = new Play())
			{
				var output = play.Do("wait 3", "tap Loader.LoadRegisterPage", "wait 1",
					"type " + Play.Form + "Name Damn", "type " + Play.Form + "Username crap99",
					"type " + Play.Form + "Email crap@example.com", "type " + Play.Form + "Password secret1",
					"tap RegisterPlayer.SubmitForm", "wait 1");
				var errors = play.Do("show " + Play.Form + "Name/ErrorField", "show " + Play.Form + "Username/ErrorField", "show " + Play.Form + "Email/ErrorField");
				Assert.Equal(2, Regex.Matches(errors, "Keep it Clean Please").Count);
				Assert.Contains("Email/ErrorField: active=True text=\"\"", errors);
				Assert.False(GameSparksBackend.AccountExists("crap99"));

				output += play.Register("alice1", "crap@example.com");
				Assert.Equal("Game", play.Scene);
				output += play.Do("tap PanelManager.ShowStartPanel", "wait 1", "type Canvas/SessionSetupPanel/ContestCode CRAP", "tap SessionManager.FindSession", "wait 2");
				Assert.DoesNotContain("Keep it Clean", play.Do("show Canvas/SessionSetupPanel/ContestCode/ErrorField"));
				Assert.Contains("Unable to find a contest", play.Do("show Canvas/WaitPanel/TimerPanel/WaitText"));

				output += play.Do("tap PanelManager.ShowInfoChangePanel", "wait 1", "type " + InfoForm + "UserName bastard",
					"type " + InfoForm + "FirstName Prick", "tap UserInfoChangeRegister.SubmitForm", "wait 1");
				var infoErrors = play.Do("show " + InfoForm + "UserName/ErrorField", "show " + InfoForm + "FirstName/ErrorField");
				Assert.Equal(2, Regex.Matches(infoErrors, "Keep it Clean Please").Count);
				Assert.True(GameSparksBackend.AccountExists("alice1"));
				Assert.False(GameSparksBackend.AccountExists("bastard"));
				Play.NoExceptions(output);
			}
		}
	}
}
