// Host: what the game's two scene files would hold. Which components sit on which objects, the
// inspector values (references, array sizes, start values) and the order of the objects, which is
// the order Awake and Start run in. Public fields left null here get a blank child from the engine
// stand-in after the build. No game logic.
using System;
using System.Linq;
using System.Reflection;
using Crosstales.BWF.Provider;
using PRIROFEN.SDKs.Facebook;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Build is the hook HostSession sets as EngineHost.SceneBuilder. The builders create root
	/// objects and set inspector fields directly. Kit.Child reuses an existing child of the same
	/// name, so a later call with an overlapping path adds to the object an earlier call made.
	/// </summary>
	public static class Scenes
	{
		public const string Login = "Login";
		public const string Game = "Game";

		/// <summary>EngineHost.SceneBuilder: builds the named scene.</summary>
		public static void Build(string name)
		{
			// An unknown scene name throws instead of building nothing.
			switch (name)
			{
				case Login:
					BuildLogin();
					break;
				case Game:
					BuildGame();
					break;
				default:
					throw new ArgumentException("no scene named " + name);
			}
		}

		// ---------------------------------------------------------------- the login scene

		static void BuildLogin()
		{
			// The forms read the bad-word sources in Awake, so the provider comes first; the beacon
			// manager wakes before the location manager, which subscribes to it in Awake.
			Keep<BadWordProviderText>("BadWordFilter");
			// Keep returns an instance that is already in the scene, so a second build doesn't
			// create these objects twice.
			Keep<BeaconManager>("BeaconManager");
			Keep<LocationManager>("LocationManager");
			Keep<FacebookProfileManager>("FacebookProfileManager");

			// Every panel of this scene hangs under this one root canvas.
			var canvas = Kit.Root("Canvas");
			var loading = Kit.Child(canvas, "LoadingPanel");
			var loadingText = Kit.Add<Text>(Kit.Child(loading, "LoadingText"));
			loadingText.text = "Loading...";
			Bars(loading);

			// The login screen shows once the service answers (Loader.ShowLogin).
			var profile = Kit.Child(canvas, "ProfilePanel", false);
			// Children created active under the hidden ProfilePanel stay hidden until ProfilePanel
			// itself is activated. The avatar, forgot-password and Facebook panels are also hidden
			// on their own.
			var loginPanel = Kit.Child(profile, "LoginPanel");
			var registerPanel = Kit.Child(profile, "RegisterPanel");
			var avatarPanel = Kit.Child(profile, "AvatarPanel", false);
			var forgotPanel = Kit.Child(profile, "ForgotPasswordPanel", false);
			var fbPanel = Kit.Child(profile, "FBUsernameSelectorPanel", false);
			// Only the two form panels get Animators.
			Kit.Add<Animator>(loginPanel);
			Kit.Add<Animator>(registerPanel);

			// Kit.R casts each object's transform to RectTransform, which is what the Loader
			// fields take.
			var loader = Kit.Root("Loader").AddComponent<Loader>();
			loader.FBUsernameSelectorPanel = Kit.R(fbPanel);
			loader.ProfilePanel = Kit.R(profile);
			loader.LoginPanel = Kit.R(loginPanel);
			loader.RegisterPanel = Kit.R(registerPanel);
			loader.ForgotPasswordPanel = Kit.R(forgotPanel);
			loader.LoadingText = loadingText;
			loader.LoadingPanel = Kit.R(loading);

			var login = Kit.Root("LoginManager").AddComponent<LoginManager>();
			// Field makes each entry a FieldScript with an InputField on its Field child; both
			// login fields are required.
			login.Username = Field(loginPanel, "InputPanel/Username", true);
			login.Password = Field(loginPanel, "InputPanel/Password", true);
			login.InputPanel = Kit.R(loginPanel, "InputPanel");
			// A Kit.R with a path creates the child where it is missing, and false hides only the
			// last part of the path.
			login.WaitPanel = Kit.R(loginPanel, "WaitPanel", false);

			// RegisterPlayer.InitializeFields looks its fields up under InputPanel/TextInputPanel.
			var register = Kit.Root("RegisterPlayer").AddComponent<RegisterPlayer>();
			var inputPanel = Kit.Child(registerPanel, "InputPanel");
			foreach (var name in new[] { "Name", "Username", "Email", "Password" })
				Field(inputPanel, "TextInputPanel/" + name, true);
			DropDown<NewDropDown>(inputPanel, "TextInputPanel/HomeVenue");
			register.InputPanel = Kit.R(inputPanel);
			register.WaitPanel = Kit.R(registerPanel, "WaitPanel", false);
			// The label's start text is set here, as an inspector value would be.
			register.HomeVenueLabel = Kit.Add<Text>(Kit.Child(inputPanel, "HomeVenueLabel"));
			register.HomeVenueLabel.text = "Home Venue";
			register.AvatarError = Kit.Add<Text>(Kit.Child(registerPanel, "AvatarError"));
			// The same AvatarButton object carries the register form's Button and, through
			// Avatars, the picker's avatar Image and prompt text.
			var avatarButton = Kit.Child(registerPanel, "AvatarButton");
			register.AvatarButton = Kit.Add<Button>(avatarButton);

			// The login scene's avatar picker returns to the register form and reports into the
			// form's AvatarError text.
			var avatars = Kit.Root("AvatarManager").AddComponent<AvatarManager>();
			Avatars(avatars, registerPanel, avatarPanel, avatarButton, register.AvatarError);

			var forgot = Kit.Root("ForgotPasswordHandler").AddComponent<ForgotPasswordHandler>();
			forgot.ChangePasswordPanel = Kit.R(forgotPanel);
			// The forgot-password fields are plain InputFields on their own named objects, not
			// FieldScript forms, so type reaches them by their own path.
			forgot.UsernameField = Kit.Add<InputField>(Kit.Child(forgotPanel, "UsernameField"));
			forgot.UsernameError = Kit.Add<Text>(Kit.Child(forgotPanel, "UsernameError"));
			forgot.GenerateKeyButton = Kit.Add<Button>(Kit.Child(forgotPanel, "GenerateKeyButton"));
			forgot.SecurityKey = Kit.Add<InputField>(Kit.Child(forgotPanel, "SecurityKey"));
			forgot.SecurityError = Kit.Add<Text>(Kit.Child(forgotPanel, "SecurityError"));
			forgot.PasswordField = Kit.Add<InputField>(Kit.Child(forgotPanel, "PasswordField"));
			forgot.PassError = Kit.Add<Text>(Kit.Child(forgotPanel, "PassError"));
			// MessagePanel is created hidden. MailText is then made under that same object and
			// stays hidden with it.
			forgot.MessagePanel = Kit.R(forgotPanel, "MessagePanel", false);
			forgot.MailText = Kit.Add<Text>(Kit.Child(forgotPanel, "MessagePanel/MailText"));
			forgot.LoginPanel = Kit.R(loginPanel);

			// FacebookRegisterManager gets no references here.
			Kit.Root("FacebookRegisterManager").AddComponent<FacebookRegisterManager>();
			// On the panel it fills, so it wakes (and fetches the venues) when the panel first shows.
			var fbDetails = fbPanel.AddComponent<FacebookExtraDetailsManager>();
			// The Facebook form's user name is a required field, and its home venue is a required
			// dropdown.
			fbDetails.UserName = Field(fbPanel, "UserName", true);
			fbDetails.HomeVenue = DropDown<NewDropDown>(fbPanel, "HomeVenue");

			// Last: once the service is up it calls Loader.CheckAutoLogin, which may answer through
			// the login form.
			Keep<GamesparksManager>("GamesparksManager");
		}

		// ---------------------------------------------------------------- the "Game" scene

		static void BuildGame()
		{
			// Keep reuses any of these already present in the scene and creates the rest as new
			// roots with these names.
			Keep<BadWordProviderText>("BadWordFilter");
			Keep<GamesparksManager>("GamesparksManager");
			Keep<BeaconManager>("BeaconManager");
			Keep<LocationManager>("LocationManager");
			Keep<FacebookProfileManager>("FacebookProfileManager");
			Keep<GooglePlayGamesManager>("GooglePlayGamesManager");
			Keep<UnityAdsManager>("UnityAdsManager");
			Keep<LORVEVIKPurchaser>("LORVEVIKPurchaser");
			Keep<ShareImage>("ShareImage");
			// A new EventSystem is made on each build and handed to PanelManager below.
			var events = Kit.Root("EventSystem").AddComponent<EventSystem>();

			var canvas = Kit.Root("Canvas");
			// Of the canvas's direct children, only MainMenuPanel starts active. Every other panel
			// here, and those created on the canvas further down, start hidden.
			var main = Kit.Child(canvas, "MainMenuPanel");
			var start = Kit.Child(canvas, "StartPanel", false);
			var setup = Kit.Child(canvas, "SessionSetupPanel", false);
			var connect = Kit.Child(canvas, "ConnectPanel", false);
			var wait = Kit.Child(canvas, "WaitPanel", false);
			var game = Kit.Child(canvas, "GamePanel", false);
			var gameover = Kit.Child(canvas, "GameoverPanel", false);
			var xp = Kit.Child(canvas, "XPPanel", false);
			var bonusAd = Kit.Child(canvas, "BonusAdPanel", false);
			var purchase = Kit.Child(canvas, "PurchasePanel", false);
			var info = Kit.Child(canvas, "InfoChangePanel", false);
			var finalReg = Kit.Child(canvas, "FinalRegPanel", false);
			var stars = Kit.Child(canvas, "StarsPanel", false);
			var rewards = Kit.Child(canvas, "RewardsPanel", false);
			var redeem = Kit.Child(canvas, "RedeemRewardPanel", false);
			var globalLB = Kit.Child(canvas, "GlobalLBPanel", false);
			var homeOptions = Kit.Child(canvas, "HomeOptionsPanel", false);
			var homeDesc = Kit.Child(canvas, "HomeOptionDescPanel", false);
			var exitGame = Kit.Child(canvas, "ExitGamePanel", false);
			var exitApp = Kit.Child(canvas, "ExitAppPanel", false);
			var loading = Kit.Child(canvas, "LoadingPanel", false);
			Bars(loading);
			// SinglePlayerGameOver starts hidden inside the hidden game-over panel.
			var single = Kit.Child(gameover, "SinglePlayerGameOver", false);
			// Shown in the lobby (the game-over panel between rounds); the single-player game over hides it.
			var sessionLB = Kit.Child(gameover, "SessionLBPanel");
			// QuestionPanel is active itself but hidden along with GamePanel until that panel
			// shows.
			var questionPanel = Kit.Child(game, "QuestionPanel");
			Kit.Add<Animator>(game);
			Kit.Add<Animator>(xp);
			Kit.Add<Animator>(homeOptions);
			Kit.Add<Animator>(questionPanel);

			// Venue images first: the managers below fill them once venues arrive.
			var images = Kit.Root("ImageLoader").AddComponent<ImageLoader>();
			// Only the last part of each path is hidden. CategoryPanel is created active under
			// WaitPanel, and CategoryManager below gets this same object.
			images.CategoryPanelVenueImage = Kit.Add<Image>(Kit.Child(wait, "CategoryPanel/VenueImage", false));
			images.InGameBanner = Kit.Add<Image>(Kit.Child(game, "InGameBanner", false));
			images.XPPanelVenueImage = Kit.Add<Image>(Kit.Child(xp, "VenueImage", false));
			images.RewardsVenueImage = Kit.Add<Image>(Kit.Child(rewards, "VenueImage", false));
			images.LobbyVenueLogo = Kit.Add<Image>(Kit.Child(gameover, "LobbyVenueLogo", false));
			images.RewardsRegVenueImage = Kit.Add<Image>(Kit.Child(finalReg, "VenueImage", false));

			// VenueManager starts before StatsManager, whose Start asks it for the current venue.
			var venues = Kit.Root("VenueManager").AddComponent<VenueManager>();
			// VenueSelectPanel starts hidden while VenueWaitPanel shows.
			var venueSelect = Kit.Child(setup, "VenueSelectPanel", false);
			var venueWait = Kit.Child(setup, "VenueWaitPanel");
			var venueDropdown = Kit.Child(venueSelect, "VenueDropdown");
			// DropDown builds the DropdownManager's parts on its DropDown child. VenueDropdown
			// itself also gets its own InputField, which VenueManager holds.
			DropDown<DropdownManager>(venueSelect, "VenueDropdown");
			venues.VenueDropdown = Kit.Add<InputField>(venueDropdown);
			venues.VenueSelectPanel = Kit.R(venueSelect);
			venues.VenueWaitPanel = Kit.R(venueWait);
			venues.VenueWaitText = Kit.Add<Text>(Kit.Child(venueWait, "VenueWaitText"));

			// Most GameManager fields point at panels and texts created above or made on the spot
			// by a path.
			var gm = Kit.Root("GameManager").AddComponent<GameManager>();
			gm.LoadingPanel = Kit.R(loading);
			gm.GamePanel = Kit.R(game);
			gm.GameoverPanel = Kit.R(gameover);
			gm.WaitPanel = Kit.R(wait);
			gm.StartPanel = Kit.R(start);
			gm.ConnectPanel = Kit.R(connect);
			gm.SetupPanel = Kit.R(setup);
			gm.SingleGameOverPanel = Kit.R(single);
			// Panels that only this manager references are created, hidden, right where they are
			// assigned.
			gm.InternetErrorPanel = Kit.R(canvas, "InternetErrorPanel", false);
			gm.SessionExitButton = Kit.R(game, "SessionExitButton");
			gm.LobbyExitButton = Kit.R(gameover, "LobbyExitButton", false);
			gm.LobbyExitPanel = Kit.R(gameover, "LobbyExitPanel", false);
			// LobbyTimer is created hidden. Adding LobbyTimerText under it does not show it again,
			// because only the last part of a path takes the active flag.
			gm.LobbyTimer = Kit.Add<Slider>(Kit.Child(gameover, "LobbyTimer", false));
			gm.LobbyTimerText = Kit.Add<Text>(Kit.Child(gameover, "LobbyTimer/LobbyTimerText"));
			// LobbyAdButton needs its own Button, added through the RectTransform's object.
			gm.LobbyAdButton = Kit.R(wait, "LobbyAdButton");
			Kit.Add<Button>(gm.LobbyAdButton.gameObject);
			gm.StarsText = Kit.Add<Text>(Kit.Child(main, "StarsText"));
			gm.LevelImage = Kit.Add<Image>(Kit.Child(main, "LevelImage"));
			gm.ConnectText = Kit.Add<Text>(Kit.Child(connect, "ConnectText"));
			gm.WaitText = Kit.Add<Text>(Kit.Child(connect, "WaitText"));
			gm.WaitTime = Kit.Add<Text>(Kit.Child(wait, "WaitTime"));
			gm.ScoreText = Kit.Add<Text>(Kit.Child(game, "ScoreText"));
			gm.SPScoreText = Kit.Add<Text>(Kit.Child(single, "SPScoreText"));
			gm.HighestText = Kit.Add<Text>(Kit.Child(single, "HighestText"));
			gm.AnsweredText = Kit.Add<Text>(Kit.Child(single, "AnsweredText"));
			gm.GameOverText = Kit.Add<Text>(Kit.Child(gameover, "GameOverText"));
			gm.BonusAdPanel = Kit.R(bonusAd);
			// The bonus ad's message and badge are created at their paths without any field
			// pointing at them.
			Kit.Add<Text>(Kit.Child(bonusAd, "OuterPanel/InnerPanel/Message"));
			Kit.Add<Animator>(Kit.Child(bonusAd, "OuterPanel/InnerPanel/Badge"));
			Kit.Add<Image>(Kit.Child(bonusAd, "OuterPanel/InnerPanel/Badge"));
			gm.SessionLbButton = Kit.Add<Button>(Kit.Child(gameover, "SessionLbButton"));
			// A pause longer than this (seconds) in a question or a lobby restarts the scene.
			gm.RestartsAfterOnPause = 60f;

			// PanelManager, with the profile form's register beside it (ShowInfoChangePanel finds it
			// with GetComponent).
			var panelObject = Kit.Root("PanelManager");
			var pm = panelObject.AddComponent<PanelManager>();
			pm.MainMenuPanel = Kit.R(main);
			// CurrentPanel and BackPanel both start at the main menu, the one panel that is shown.
			pm.CurrentPanel = Kit.R(main);
			pm.BackPanel = Kit.R(main);
			pm.StartPanel = Kit.R(start);
			pm.ConnectPanel = Kit.R(connect);
			pm.WaitPanel = Kit.R(wait);
			pm.SessionSetupPanel = Kit.R(setup);
			pm.GamePanel = Kit.R(game);
			pm.XPPanel = Kit.R(xp);
			pm.PurchasePanel = Kit.R(purchase);
			pm.ProductPanel = Kit.R(purchase, "ProductPanel");
			pm.ProductItems = Kit.R(purchase, "ProductPanel/ProductItems");
			pm.InfoChangePanel = Kit.R(info);
			pm.FinalRegPanel = Kit.R(finalReg);
			pm.PassesNotifyPanel = Kit.R(canvas, "PassesNotifyPanel", false);
			pm.SessionLBPanel = Kit.R(sessionLB);
			pm.GlobalLBPanel = Kit.R(globalLB);
			pm.SinglePlayerGameOver = Kit.R(single);
			pm.HomeOptionsPanel = Kit.R(homeOptions);
			pm.HomeOptionDescPanel = Kit.R(homeDesc);
			// Creates four hidden panels, Description0 to Description3, under the option
			// description panel.
			pm.DescPanels = Enumerable.Range(0, 4).Select(i => Kit.R(homeDesc, "Description" + i, false)).ToArray();
			pm.StarsPanel = Kit.R(stars);
			pm.RewardsPanel = Kit.R(rewards);
			pm.RedeemRewardPanel = Kit.R(redeem);
			pm.RedeemCongratsPanel = Kit.R(canvas, "RedeemCongratsPanel", false);
			pm.ShareSelectPanel = Kit.R(canvas, "ShareSelectPanel", false);
			pm.StillPassesLoadingPanel = Kit.R(main, "StillPassesLoadingPanel", false);
			pm.ExitGamePanel = Kit.R(exitGame);
			pm.ExitAppPanel = Kit.R(exitApp);
			pm.EventSystem = events;
			pm.EnergyPassMessage = Kit.Add<Text>(Kit.Child(main, "EnergyPassMessage"));
			pm.LiveSessionButton = Kit.Add<Button>(Kit.Child(main, "LiveSessionButton"));
			pm.LockPanel = Kit.R(main, "LockPanel", false);
			pm.Howtoplaytemp = Kit.R(canvas, "Howtoplaytemp", false);
			pm.SharePanel = Kit.R(canvas, "SharePanel", false);
			pm.Share = Kit.Add<Button>(Kit.Child(canvas, "SharePanel/Share"));
			// The white panel sits under a child that shares the redeem panel's own name, so its
			// full path runs RedeemRewardPanel/RedeemRewardPanel/WhitePanel.
			var redeemWhite = Kit.Child(redeem, "RedeemRewardPanel/WhitePanel");
			// ServerFieldPanel and RewardLabel are created hidden first. The children made under
			// them next leave them hidden, and RewardsManager later picks ServerFieldPanel up
			// again.
			Kit.Child(redeemWhite, "ServerFieldPanel", false);
			Kit.Child(redeemWhite, "RewardLabel", false);
			Kit.Add<Text>(Kit.Child(redeemWhite, "RewardLabel/RewardIdLabel"));
			Kit.Add<Button>(Kit.Child(redeemWhite, "Redeem"));
			Kit.Add<Button>(Kit.Child(redeemWhite, "ServerFieldPanel/Confirm"));

			// The profile form: its fields under InfoPanel, its avatar picker as child 1.
			var infoPanel = Kit.Child(info, "InfoPanel");
			var infoAvatar = Kit.Child(info, "AvatarManager");
			// UserInfoChangeRegister and PanelManager share the PanelManager object.
			var uicr = panelObject.AddComponent<UserInfoChangeRegister>();
			uicr.UserInfoChangePanel = Kit.R(info);
			uicr.Scroll = Kit.Add<ScrollRect>(Kit.Child(infoPanel, "InputPanel"));
			uicr.OverallErrorText = Kit.Add<Text>(Kit.Child(infoPanel, "OverallErrorText"));
			var infoFields = Kit.Child(infoPanel, "InputPanel/ScrollablePanel/FieldsPanel");
			// Only UserName, FirstName and Email are required on the profile form.
			Field(infoFields, "UserName", true);
			Field(infoFields, "FirstName", true);
			Field(infoFields, "LastName", false);
			Field(infoFields, "MobileNumber", false);
			Field(infoFields, "BirthDate", false);
			Field(infoFields, "Email", true);
			Field(infoFields, "Age", false);
			DropDown<NewDropDown>(infoFields, "Gender");
			// A second AvatarManager sits on the profile panel's AvatarManager child, with its
			// picker hidden and its error text under InfoPanel.
			var profileAvatars = infoAvatar.AddComponent<AvatarManager>();
			var infoAvatarButton = Kit.Child(infoPanel, "AvatarButton");
			Kit.Add<Button>(infoAvatarButton);
			Avatars(profileAvatars, infoPanel, Kit.Child(infoAvatar, "AvatarPanel", false), infoAvatarButton, Kit.Add<Text>(Kit.Child(infoPanel, "AvatarError")));

			// QuestionManager receives the question panel's parts, four answer buttons and their
			// texts.
			var qm = Kit.Root("QuestionManager").AddComponent<QuestionManager>();
			qm.QuestionPanel = Kit.R(questionPanel);
			qm.BonusPanel = Kit.R(questionPanel, "BonusPanel", false);
			qm.CategoryImage = Kit.Add<Image>(Kit.Child(questionPanel, "CategoryImage"));
			qm.QuestionTimer = Kit.Add<Slider>(Kit.Child(questionPanel, "QuestionTimer"));
			qm.QuestionText = Kit.Add<Text>(Kit.Child(questionPanel, "QuestionText"));
			qm.QuestionCountText = Kit.Add<Text>(Kit.Child(questionPanel, "QuestionCountText"));
			qm.AnswerTimeText = Kit.Add<Text>(Kit.Child(questionPanel, "AnswerTimeText"));
			// Both arrays are sized four, one slot per answer, and the loop below fills them.
			qm.Buttons = new RectTransform[4];
			qm.Options = new Text[4];
			for (int i = 0; i < 4; i++)
			{
				var answer = Kit.Child(questionPanel, "Answers/Answer" + i);
				Kit.Add<Image>(answer);
				var button = Kit.Add<Button>(answer);
				// Each pass takes its own copy of i. A lambda capturing i itself would see its
				// final value, 4, on every button; with the copy, Answer2 submits 2.
				int index = i;
				// The listener looks up QuestionManager.Instance when it is clicked, not the qm
				// built here.
				button.onClick.AddListener(() => QuestionManager.Instance.SubmitAnswer(index));
				qm.Buttons[i] = Kit.R(answer);
				qm.Options[i] = Kit.Add<Text>(Kit.Child(answer, "Text"));
			}
			// The answer sprites are loaded by resource path while the scene is built.
			qm.SPLogo = Resources.Load<Sprite>("Sprites/SPLogo");
			qm.RightImage = Resources.Load<Sprite>("Sprites/RightAnswer");
			qm.WrongImage = Resources.Load<Sprite>("Sprites/WrongAnswer");
			qm.DefaultImage = Resources.Load<Sprite>("Sprites/DefaultAnswer");
			qm.LockedImage = Resources.Load<Sprite>("Sprites/LockedAnswer");
			qm.LobbyProfilePanel = Kit.R(gameover, "LobbyProfilePanel");
			qm.LobbyBottomPanel = Kit.R(game, "LobbyBottomPanel", false);

			// LifeLineManager is internal to the game's assembly: placed and wired by name.
			var llm = Kit.Add(Kit.Root("LifeLineManager"), "LifeLineManager");
			// GetMethod without flags finds only a public method, looked up here on the type found
			// by name.
			var useLifeLine = llm.GetType().GetMethod("UseLifeLine");
			var lifelines = new RectTransform[3];
			for (int i = 0; i < 3; i++)
			{
				var lifeline = Kit.Child(game, "LifeLines/LifeLine" + i);
				Kit.Add<Image>(lifeline);
				Kit.Add<LifeLineButton>(lifeline);
				Kit.Add<Animator>(lifeline);
				var rt = Kit.R(lifeline);
				// Each click finds the live LifeLineManager again and passes that button's own
				// RectTransform. rt is declared inside the loop, so each closure keeps its own.
				Kit.Add<Button>(lifeline).onClick.AddListener(() => Kit.Invoke(useLifeLine, Live(llm.GetType()), rt));
				lifelines[i] = rt;
			}
			// The array goes in through Kit.Set, which writes a field or settable property by
			// name, walking up the base types.
			Kit.Set(llm, "LifelineButtons", lifelines);

			var categories = Kit.Root("CategoryManager").AddComponent<CategoryManager>();
			// This is the same CategoryPanel object the ImageLoader step created under WaitPanel.
			var categoryPanel = Kit.Child(wait, "CategoryPanel");
			categories.CategoryPanel = Kit.R(categoryPanel);
			categories.ButtonsPanel = Kit.R(categoryPanel, "ButtonsPanel");
			categories.ItemsPanel = Kit.R(categoryPanel, "ButtonsPanel/ItemsPanel");
			categories.CatText = Kit.Add<Text>(Kit.Child(categoryPanel, "CatText"));
			categories.TimerPanel = Kit.R(wait, "TimerPanel");
			categories.WaitText = Kit.Add<Text>(Kit.Child(wait, "TimerPanel/WaitText"));
			categories.SessionFound = Kit.R(wait, "SessionFound");
			// SessionFound starts shown and SessionNotFound starts hidden.
			categories.SessionNotFound = Kit.R(wait, "SessionNotFound", false);

			var sessions = Kit.Root("SessionManager").AddComponent<SessionManager>();
			// Field returns the FieldScript, and ContestCode stores the RectTransform of its
			// object, a required field.
			sessions.ContestCode = Kit.R(Field(setup, "ContestCode", true).gameObject);

			// StatsManager takes the XP reward screen's parts and the main menu's XP and passes
			// displays.
			var sm = Kit.Root("StatsManager").AddComponent<StatsManager>();
			sm.XPPanel = Kit.R(xp);
			sm.RegisterButton = Kit.R(xp, "RegisterButton", false);
			sm.EndGameRewardXPText = Kit.Add<Text>(Kit.Child(xp, "EndGameRewardXPText"));
			sm.AdBonusText = Kit.Add<Text>(Kit.Child(xp, "AdBonusText"));
			sm.FirstGameInfo = Kit.R(xp, "FirstGameInfo", false);
			sm.EndGameXpSlider = Kit.Add<Slider>(Kit.Child(xp, "EndGameXpSlider"));
			Kit.Add<Text>(Kit.Child(xp, "EndGameXpSlider/ExperienceText"));
			sm.MainMenuXPText = Kit.Add<Text>(Kit.Child(main, "MainMenuXPText"));
			sm.HomeScreenXPSlider = Kit.Add<Slider>(Kit.Child(main, "HomeScreenXPSlider"));
			sm.PassesText = Kit.Add<Text>(Kit.Child(main, "PassesText"));
			// The reward screen's "+N" stars (StatsManager.SetXPText).
			sm.StarText = Kit.Add<Text>(Kit.Child(xp, "StarText"));
			// The XP boost texts start hidden, with the multiplier already reading x2.
			sm.XPBoostTimerText = Kit.Add<Text>(Kit.Child(main, "XPBoost/XPBoostTimerText", false));
			sm.XPBoostMultiplierText = Kit.Add<Text>(Kit.Child(main, "XPBoost/XPBoostMultiplierText", false));
			sm.XPBoostMultiplierText.text = "x2";

			// ProfileManager takes image and name pairs from the main menu, the profile form, the
			// lobby, the wait panel and the stars panel.
			var profile = Kit.Root("ProfileManager").AddComponent<ProfileManager>();
			profile.MenuProfileImage = Kit.Add<Image>(Kit.Child(main, "Profile/MenuProfileImage"));
			profile.MenuUsername = Kit.Add<Text>(Kit.Child(main, "Profile/MenuUsername"));
			profile.MenuName = Kit.Add<Text>(Kit.Child(main, "Profile/MenuName"));
			profile.ProfileImage = Kit.Add<Image>(Kit.Child(infoPanel, "ProfileImage"));
			profile.UsernameText = Kit.Add<Text>(Kit.Child(infoPanel, "UsernameText"));
			// LobbyProfilePanel reuses the object the QuestionManager step made under the
			// game-over panel.
			profile.LBProfileImage = Kit.Add<Image>(Kit.Child(gameover, "LobbyProfilePanel/LBProfileImage"));
			profile.LBUsername = Kit.Add<Text>(Kit.Child(gameover, "LobbyProfilePanel/LBUsername"));
			profile.WProfileImage = Kit.Add<Image>(Kit.Child(wait, "Profile/WProfileImage"));
			profile.WUsername = Kit.Add<Text>(Kit.Child(wait, "Profile/WUsername"));
			profile.RewardsImage = Kit.Add<Image>(Kit.Child(stars, "Profile/RewardsImage"));
			profile.RewardsUsername = Kit.Add<Text>(Kit.Child(stars, "Profile/RewardsUsername"));

			Kit.Root("RewardsPlatform").AddComponent<RewardsPlatform>();

			// RewardsManager's item list goes under the rewards panel's ContentPanel/ItemsPanel.
			var rm = Kit.Root("RewardsManager").AddComponent<RewardsManager>();
			rm.RewardsParentPanel = Kit.R(rewards);
			rm.ContentPanel = Kit.R(rewards, "ContentPanel");
			rm.ItemsPanel = Kit.R(rewards, "ContentPanel/ItemsPanel");
			rm.VenueStarCount = Kit.Add<Text>(Kit.Child(rewards, "VenueStarCount"));
			rm.RedeemPanel = Kit.R(redeem);
			// ServerFieldPanel reuses the hidden object made with the redeem panel, and ServerId
			// goes under it.
			rm.ServerIdPanel = Kit.R(redeemWhite, "ServerFieldPanel", false);
			rm.ServerId = Kit.Add<InputField>(Kit.Child(redeemWhite, "ServerFieldPanel/ServerId"));

			// The rewards programme form (RewardRegister.Start looks its fields up on it).
			var rr = Kit.Root("RewardRegister").AddComponent<RewardRegister>();
			rr.RewardRegistrationPanel = Kit.R(finalReg);
			var regFields = Kit.Child(finalReg, "InputPanel/ScrollablePanel/FieldsPanel");
			// Every field of the rewards form is required, unlike the same names on the profile
			// form.
			foreach (var name in new[] { "FirstName", "LastName", "MobileNumber", "BirthDate", "Email", "Age" })
				Field(regFields, name, true);
			DropDown<NewDropDown>(regFields, "Gender");
			// Terms and Offers are Toggles that the toggle command can set by path.
			rr.Terms = Kit.Add<Toggle>(Kit.Child(finalReg, "InputPanel/Terms"));
			rr.Offers = Kit.Add<Toggle>(Kit.Child(finalReg, "InputPanel/Offers"));
			rr.TermsError = Kit.Add<Text>(Kit.Child(finalReg, "InputPanel/TermsError"));
			rr.GenderError = Kit.Add<Text>(Kit.Child(finalReg, "InputPanel/GenderError"));
			rr.EmailError = Kit.Add<Text>(Kit.Child(finalReg, "InputPanel/EmailError"));
			// The terms texts exist at their paths with no field assigned to them.
			Kit.Add<Text>(Kit.Child(finalReg, "TOS/InfoPanel/Parent/Panel/VenueTOS/VenueName"));
			Kit.Add<Text>(Kit.Child(finalReg, "TOS/InfoPanel/Parent/Panel/VenueTOS/Viewport/Panel/Content"));

			// VenueStarsManager's item list goes under the stars panel's ContentPanel/ItemsPanel.
			var vsm = Kit.Root("VenueStarsManager").AddComponent<VenueStarsManager>();
			vsm.StarsParentPanel = Kit.R(stars);
			vsm.ContentPanel = Kit.R(stars, "ContentPanel");
			vsm.ItemsPanel = Kit.R(stars, "ContentPanel/ItemsPanel");

			var glb = Kit.Root("GlobalLeaderBoardManager").AddComponent<GlobalLeaderBoardManager>();
			glb.LeaderboardPanel = Kit.R(globalLB, "LeaderboardPanel");
			glb.ItemsPanel = Kit.R(globalLB, "LeaderboardPanel/ItemsPanel");
			var playerRow = Kit.Child(globalLB, "PlayerInfoPanel");
			// Prefabs.Row gives the player's own row ItemData over Rank, Name and Score texts, the
			// same layout the leaderboard row prefab has.
			Prefabs.Row(playerRow);
			glb.PlayerInfoPanel = Kit.R(playerRow);

			// The session leaderboard of the lobby and the venue game over.
			var lbm = Kit.Root("LeaderboardManager").AddComponent<LeaderboardManager>();
			lbm.LeaderboardPanel = Kit.R(sessionLB, "LeaderboardPanel");
			lbm.ItemsPanel = Kit.R(sessionLB, "LeaderboardPanel/ItemsPanel");
			var sessionPlayerRow = Kit.Child(sessionLB, "PlayerInfoPanel");
			// The session's own player row gets the same ItemData layout through Prefabs.Row.
			Prefabs.Row(sessionPlayerRow);
			lbm.PlayerInfoPanel = Kit.R(sessionPlayerRow);

			// The searching rings of the connect screen, and the status bars.
			var ripple = Kit.Child(connect, "Ripple").AddComponent<RippleEffect>();
			// Panel is the Rings child of the Ripple object that carries RippleEffect.
			ripple.Panel = Kit.R(connect, "Ripple/Rings");
			var prefs = Kit.Root("PlayerPrefValue").AddComponent<GetPlayerPrefValue>();
			// The two preference key names are given to the component's prefstring and prefInt
			// fields.
			prefs.prefstring = "PlayerUsername";
			prefs.prefInt = "PlayerAvatar";

			// Last, so its Start (loading the player's data into every manager above) runs after
			// theirs.
			Kit.Root("InitializeStats").AddComponent<InitializeStats>();
		}

		// ---------------------------------------------------------------- parts

		/// <summary>A component of an object that stays across scenes: a scene holds one, once.</summary>
		static T Keep<T>(string name) where T : Component
		{
			// Kit.Live searches the whole scene and prefers an instance on an active object. Any
			// instance found, even an inactive one, is returned instead of making a new root.
			var live = Kit.Live(typeof(T)) as T;
			if (live != null)
				return live;
			return Kit.Root(name).AddComponent<T>();
		}

		/// <summary>
		/// Used by the lifeline listeners, so each click finds the live instance when it happens.
		/// </summary>
		static Component Live(Type type)
		{
			return Kit.Live(type);
		}

		/// <summary>A form field as FieldScript reads it: Field (InputField) with Placeholder, ErrorField, Verified, Asterisk.</summary>
		static FieldScript Field(GameObject parent, string path, bool required)
		{
			// Kit.Child and Kit.Add reuse what already exists, so calling Field again on the same
			// path adds nothing twice and only resets the three settings.
			var go = Kit.Child(parent, path);
			var field = Kit.Add<FieldScript>(go);
			// This points at the field's own RectTransform.
			field.This = Kit.R(go);
			field.IsRequired = required;
			field.ShowFeedbackIcons = true;
			Kit.Add<InputField>(Kit.Child(go, "Field"));
			Kit.Add<Text>(Kit.Child(go, "Field/Placeholder"));
			Kit.Add<Text>(Kit.Child(go, "ErrorField"));
			// Verified and Asterisk are created hidden.
			Kit.Child(go, "Verified", false);
			Kit.Child(go, "Asterisk", false);
			return field;
		}

		/// <summary>A dropdown as NewDropDown reads it: DropDown (InputField) with Value, Placeholder, ShowMenuButton, MaskPanel, MenuViewport/Items.</summary>
		static T DropDown<T>(GameObject parent, string path) where T : NewDropDown
		{
			var go = Kit.Child(parent, path);
			var dropdown = Kit.Add<T>(go);
			// Every dropdown built here is required and shows feedback icons.
			dropdown.IsRequired = true;
			dropdown.ShowFeedbackIcons = true;
			// The interactive parts live on the DropDown child: its InputField, the Value and
			// Placeholder texts, the menu button, the mask, and an empty Items object under
			// MenuViewport.
			var field = Kit.Child(go, "DropDown");
			Kit.Add<InputField>(field);
			Kit.Add<Text>(Kit.Child(field, "Value"));
			Kit.Add<Text>(Kit.Child(field, "Placeholder"));
			Kit.Add<Button>(Kit.Child(field, "ShowMenuButton"));
			Kit.Add<Button>(Kit.Child(field, "MaskPanel"));
			Kit.Child(field, "MenuViewport/Items");
			Kit.Add<Text>(Kit.Child(go, "ErrorField"));
			Kit.Child(go, "Asterisk", false);
			Kit.Child(go, "Verified", false);
			return dropdown;
		}

		/// <summary>An avatar picker: the form it returns to, its grid panel, the form's avatar button.</summary>
		static void Avatars(AvatarManager avatars, GameObject form, GameObject picker, GameObject avatarButton, Text error)
		{
			// The picker returns to the given form, and its item grid sits under
			// picker/Scrollable/AvatarItems.
			avatars.RegisterPanel = Kit.R(form);
			avatars.AvatarPanel = Kit.R(picker);
			avatars.Scrollable = Kit.R(picker, "Scrollable");
			avatars.AvatarItemsPanel = Kit.R(picker, "Scrollable/AvatarItems");
			avatars.AvatarError = error;
			// AvatarImage and PlayerAvatar are the same Image, on the form's avatar button.
			avatars.AvatarImage = Kit.Add<Image>(avatarButton);
			avatars.PlayerAvatar = avatars.AvatarImage;
			avatars.SelectAvatarText = Kit.Add<Text>(Kit.Child(avatarButton, "SelectAvatarText"));
			avatars.SelectAvatarText.text = "Select Avatar";
			// Inactive avatars are white at low alpha, and the active one is fully opaque white.
			avatars.ColorInactive = new Color(1f, 1f, 1f, 0.22745098f);
			avatars.ColorActive = new Color(1f, 1f, 1f, 1f);
		}

		/// <summary>The three status bars InternetAnimation lights (top, middle, bottom).</summary>
		static void Bars(GameObject parent)
		{
			// InternetAnimation is added only after its three bar images exist under the same
			// object.
			var go = Kit.Child(parent, "InternetAnimation");
			foreach (var bar in new[] { "top", "middle", "bottom" })
				Kit.Add<Image>(Kit.Child(go, bar));
			go.AddComponent<InternetAnimation>();
		}
	}
}
