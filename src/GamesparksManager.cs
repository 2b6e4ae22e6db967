using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Everything the game asks of GameSparks: registration, login, the player's saved data
/// (GSProfile), and the global, session and venue leaderboards. One object lives across both
/// scenes; a second copy in a reloaded scene destroys itself.
/// </summary>
public class GamesparksManager : Singleton<GamesparksManager>
{
    /// <summary>
    /// Short code of the session leaderboard; a session's rows are in the partition
    /// SESSION_LB.SID.&lt;session id&gt;.
    /// </summary>
    public const string SessionLeaderboard = "SESSION_LB";

    const string LoadPlayerDataEvent = "LOAD_PLAYER_DATA";
    const string SavePlayerDataEvent = "SAVE_PLAYER_DATA";
    const string GlobalScoreEvent = "GLOBAL_SCORE";
    const string SessionScoreEvent = "SESSION_SCORE";
    const string VenueScoreEvent = "VENUE_SCORE";

    static GamesparksManager persistent;

    bool stillLoadingPasses;
    string accountUserName;

    /// <summary>
    /// The player's saved data, read by the managers' Load*FromGS methods. Null until
    /// LoadPlayerDataFromGS has loaded it.
    /// </summary>
    public GSData GSProfile { get; private set; }

    public string GSPlayerId { get; private set; }

    /// <summary>
    /// Set by a registration: the first Game scene then pushes the local profile and gives the
    /// registration passes. Cleared once the player data has been loaded.
    /// </summary>
    public bool IsFirstLogin { get; private set; }

    /// <summary>
    /// True while the player's data is loading; the passes panel shows meanwhile and the profile
    /// is not saved.
    /// </summary>
    public bool StillLoadingPasses
    {
        get { return stillLoadingPasses; }
        set
        {
            stillLoadingPasses = value;
            // Data held from an earlier scene is stale once a load begins.
            if (value)
            {
                GSProfile = null;
            }
            if (PanelManager.Instance != null)
            {
                PanelManager.Instance.ChangeStillLoadingPassesPanel(value);
            }
        }
    }

    void Awake()
    {
        // A copy in a reloaded scene leaves the one that came across scene loads in charge.
        if (persistent != null && persistent != this)
        {
            DestroyImmediate(gameObject);
            return;
        }

        persistent = this;
        DontDestroyOnLoad(gameObject);

        GS.GameSparksAvailable += OnGameSparksAvailable;
    }

    void OnDestroy()
    {
        if (persistent == this)
        {
            persistent = null;
            GS.GameSparksAvailable -= OnGameSparksAvailable;
        }
    }

    void OnGameSparksAvailable(bool available)
    {
        Debug.Log("GameSparks available: " + available);

        // Only the login scene has a Loader; it logs in with the saved details or shows the login.
        if (available && Loader.Instance != null)
        {
            Loader.Instance.CheckAutoLogin();
        }
    }

    #region Loading panel

    /// <summary>
    /// Shows the loading panel of the scene that is up: GameManager's in "Game", Loader's in the
    /// login scene.
    /// </summary>
    public static void StartLoading()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.StartLoading();
        }
        else if (Loader.Instance != null)
        {
            Loader.Instance.StartLoading();
        }
    }

    public static void StopLoading()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.StopLoading();
        }
        else if (Loader.Instance != null)
        {
            Loader.Instance.StopLoading();
        }
    }

    #endregion

    #region Register and login

    /// <summary>
    /// Registers the player. A taken username goes back to the form; on success the login and
    /// profile prefs are saved and the Game scene loads.
    /// </summary>
    public void RegisterPlayerToGS(RegisterModel model)
    {
        StartLoading();

        // GetVenueID records the chosen venue's name only when no home venue is saved, so the
        // one of an earlier account on this phone is dropped first.
        PlayerPrefs.DeleteKey("PlayerHomeVenue");
        string venueId = RegisterPlayer.Instance.GetVenueID();

        var scriptData = new GSRequestData();
        scriptData.AddString("email", model.Email);
        scriptData.AddString("homeVenue", venueId);

        new RegistrationRequest()
            .SetUserName(model.Username)
            .SetPassword(model.Password)
            .SetDisplayName(model.Name)
            .SetScriptData(scriptData)
            .Send((response) =>
            {
                StopLoading();
                if (response.HasErrors)
                {
                    Debug.Log("Registration failed: " + response.Errors.JSON);
                    if (response.Errors.ContainsKey("USERNAME"))
                    {
                        RegisterPlayer.Instance.OnExistingUsername();
                    }
                    else
                    {
                        RegisterPlayer.Instance.ShowError("Error in connection!");
                    }
                    return;
                }

                GSPlayerId = response.UserId;
                PlayerPrefs.SetString("PlayerUsername", model.Username);
                PlayerPrefs.SetString("Password", model.Password);
                PlayerPrefs.SetString("PlayerEmail", model.Email);
                PlayerPrefs.SetString("PlayerFirstName", model.Name);
                PlayerPrefs.SetString("PlayerName", model.Name);

                IsFirstLogin = true;
                SceneManager.LoadScene("Game");
            });
    }

    /// <summary>
    /// Logs the player in. A refused login shows the error on the login form, or, after an
    /// automatic try, forgets the saved password and shows the login. On success the prefs are
    /// saved from the account and the Game scene loads.
    /// </summary>
    public void LoginPlayer(LoginModel model, bool autoLogin = false)
    {
        StartLoading();

        new AuthenticationRequest()
            .SetUserName(model.Username)
            .SetPassword(model.Password)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Login failed: " + response.Errors.JSON);
                    StopLoading();
                    if (autoLogin)
                    {
                        PlayerPrefs.DeleteKey("Password");
                        Loader.Instance.CheckAutoLogin();
                    }
                    else
                    {
                        LoginManager.Instance.ShowConnectionError(response.Errors.ContainsKey("DETAILS") ? "Wrong username or password!" : "Error in connection!");
                    }
                    return;
                }

                GSPlayerId = response.UserId;
                IsFirstLogin = model.IsFirstLogin;
                PlayerPrefs.SetString("PlayerUsername", model.Username);
                PlayerPrefs.SetString("Password", model.Password);

                // The Game scene's start shows the profile from the prefs before the saved data
                // arrives, so they are taken from the account first.
                RequestPlayerData((profile) =>
                {
                    SavePrefsFromProfile(profile);
                    SceneManager.LoadScene("Game");
                }, () =>
                {
                    SceneManager.LoadScene("Game");
                });
            });
    }

    /// <summary>
    /// Logs in the social player whose account is connected to this Facebook login and loads the
    /// Game scene; a player with no account yet goes to onNewSocialPlayer to pick a username.
    /// </summary>
    public void FacebookLogin(FacebookModel profile, Action onNewSocialPlayer)
    {
        StartLoading();

        new FacebookConnectRequest()
            .SetAccessToken(PlayerPrefs.GetString("AuthToken"))
            .SetDoNotCreateNewPlayer(true)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Facebook connect: " + response.Errors.JSON);
                    if (string.Equals(response.Errors.GetString("DETAILS"), "NOT_CONNECTED"))
                    {
                        onNewSocialPlayer();
                    }
                    else
                    {
                        StopLoading();
                        if (Loader.Instance != null)
                        {
                            Loader.Instance.ShowLogin();
                        }
                    }
                    return;
                }

                GSPlayerId = response.UserId;
                IsFirstLogin = false;
                RequestPlayerData((data) =>
                {
                    PlayerPrefs.SetString("PlayerUsername", accountUserName);
                    SavePrefsFromProfile(data);
                    SceneManager.LoadScene("Game");
                }, () =>
                {
                    StopLoading();
                });
            });
    }

    /// <summary>
    /// Makes the social player's account with the chosen username and home venue, then loads the
    /// Game scene as a first login; a taken username goes to onExistingUsername.
    /// </summary>
    public void RegisterFacebookPlayer(FacebookModel model, string homeVenue, Action onExistingUsername)
    {
        StartLoading();

        var scriptData = new GSRequestData();
        scriptData.AddString("email", model.Email);
        scriptData.AddString("homeVenue", homeVenue);

        new FacebookConnectRequest()
            .SetAccessToken(PlayerPrefs.GetString("AuthToken"))
            .SetUserName(model.Username)
            .SetDisplayName(model.Name)
            .SetScriptData(scriptData)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Facebook registration failed: " + response.Errors.JSON);
                    StopLoading();
                    if (response.Errors.ContainsKey("USERNAME"))
                    {
                        onExistingUsername();
                    }
                    return;
                }

                GSPlayerId = response.UserId;
                PlayerPrefs.SetString("PlayerUsername", model.Username);
                PlayerPrefs.SetString("PlayerEmail", model.Email);
                PlayerPrefs.SetString("PlayerFirstName", model.Name);
                PlayerPrefs.SetString("PlayerName", model.Name);
                PlayerPrefs.SetString("PlayerHomeVenue", homeVenue);

                IsFirstLogin = response.NewPlayer ?? true;
                SceneManager.LoadScene("Game");
            });
    }

    void SavePrefsFromProfile(GSData profile)
    {
        string[] keys = { "PlayerEmail", "PlayerFirstName", "PlayerName", "PlayerLastName", "PlayerHomeVenue" };
        foreach (var key in keys)
        {
            if (profile.ContainsKey(key))
            {
                PlayerPrefs.SetString(key, profile.GetString(key));
            }
        }

        var avatar = profile.GetInt("PlayerAvatar");
        if (avatar.HasValue && !string.Equals(PlayerPrefs.GetString("Password"), "FB"))
        {
            PlayerPrefs.SetInt("PlayerAvatar", avatar.Value);
        }
    }

    #endregion

    #region Player data

    /// <summary>
    /// Loads the saved data into GSProfile, then lets the managers read it, and ends the loading
    /// state.
    /// </summary>
    public void LoadPlayerDataFromGS()
    {
        StillLoadingPasses = true;
        StartLoading();

        RequestPlayerData((profile) =>
        {
            try
            {
                GSProfile = profile;
                if (!GSProfile.ContainsKey("GSPlayerId") && !string.IsNullOrEmpty(GSPlayerId))
                {
                    GSProfile.BaseData["GSPlayerId"] = GSPlayerId;
                }

                ProfileManager.Instance.Initialize();
                StatsManager.Instance.Initialize();
                LifeLineManager.Instance.Initialize();
                RewardsPlatform.Instance.Initialize();

                // A reloaded Game scene is not a first login again.
                IsFirstLogin = false;
            }
            finally
            {
                StopLoading();
                StillLoadingPasses = false;
            }
        }, () =>
        {
            StopLoading();
            StillLoadingPasses = false;
        });
    }

    void RequestPlayerData(Action<GSData> success, Action fail)
    {
        new LogEventRequest()
            .SetEventKey(LoadPlayerDataEvent)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Loading the player data failed: " + response.Errors.JSON);
                    fail();
                    return;
                }

                accountUserName = response.ScriptData.GetString("userName");
                var playerId = response.ScriptData.GetString("playerId");
                if (!string.IsNullOrEmpty(playerId))
                {
                    GSPlayerId = playerId;
                }
                success(response.ScriptData.GetGSData("player") ?? new GSData());
            });
    }

    /// <summary>
    /// On the first login, pushes the profile known on the phone (names, e-mail, avatar, home
    /// venue) and the registration time to the saved data.
    /// </summary>
    public void SetPrivateData()
    {
        var data = new Dictionary<string, object>();
        data.Add("GSPlayerId", GSPlayerId);
        data.Add("PlayerUsername", PlayerPrefs.GetString("PlayerUsername"));
        data.Add("PlayerFirstName", PlayerPrefs.GetString("PlayerFirstName"));
        data.Add("PlayerName", PlayerPrefs.GetString("PlayerFirstName"));
        data.Add("PlayerEmail", PlayerPrefs.GetString("PlayerEmail"));
        data.Add("PlayerHomeVenue", PlayerPrefs.GetString("PlayerHomeVenue"));
        if (string.Equals(PlayerPrefs.GetString("Password"), "FB"))
        {
            data.Add("PlayerAvatar", PlayerPrefs.GetString("AuthToken"));
        }
        else
        {
            data.Add("PlayerAvatar", PlayerPrefs.GetInt("PlayerAvatar"));
        }
        data.Add("RegisrationTimestamp", DateTime.Now);
        UpdateJsonSet(data);
    }

    /// <summary>
    /// Saves these keys to the player's data, and into GSProfile at once, then calls success or
    /// fail when the service has answered.
    /// </summary>
    public void UpdateJsonSet(Dictionary<string, object> data, Action success = null, Action fail = null)
    {
        var requestData = ToRequestData(data);
        if (GSProfile != null)
        {
            foreach (var pair in requestData.BaseData)
            {
                GSProfile.BaseData[pair.Key] = pair.Value;
            }
        }

        new LogEventRequest()
            .SetEventKey(SavePlayerDataEvent)
            .SetEventAttribute("DATA", requestData)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.Log("Saving the player data failed: " + response.Errors.JSON);
                    if (fail != null)
                    {
                        fail();
                    }
                    return;
                }

                if (success != null)
                {
                    success();
                }
            });
    }

    static GSRequestData ToRequestData(Dictionary<string, object> data)
    {
        var requestData = new GSRequestData();
        if (data == null)
        {
            return requestData;
        }

        foreach (var pair in data)
        {
            var value = pair.Value;
            if (value == null || value is string)
            {
                requestData.AddString(pair.Key, (string)value);
            }
            else if (value is int || value is long || value is short || value is byte)
            {
                requestData.AddNumber(pair.Key, Convert.ToInt64(value));
            }
            else if (value is float || value is double || value is decimal)
            {
                requestData.AddNumber(pair.Key, Convert.ToDouble(value));
            }
            else if (value is bool)
            {
                requestData.AddBoolean(pair.Key, (bool)value);
            }
            else if (value is DateTime)
            {
                requestData.AddDate(pair.Key, (DateTime)value);
            }
            else if (value is GSData)
            {
                requestData.AddObject(pair.Key, (GSData)value);
            }
            else
            {
                requestData.AddString(pair.Key, JsonMapper.ToJson(value));
            }
        }
        return requestData;
    }

    public void UpdateProfile()
    {
        UpdateProfile(false);
    }

    /// <summary>
    /// Saves what the managers hold that the load reads back: the rewards account, the venue
    /// registrations, lifelines, XP and level, passes, stars, scores and sessions. With restart,
    /// the Game scene reloads once the save is answered.
    /// </summary>
    public void UpdateProfile(bool restart)
    {
        // Before the data is loaded the managers hold nothing of the player's to save.
        if (GSProfile == null || StillLoadingPasses)
        {
            if (restart)
            {
                SceneManager.LoadScene("Game");
            }
            return;
        }

        var data = new Dictionary<string, object>();

        var rewards = RewardsPlatform.Instance;
        if (rewards != null)
        {
            if (rewards.RewardsProfile != null)
            {
                data.Add("RPModel", JsonMapper.ToJson(rewards.RewardsProfile));
            }
            if (rewards.VenueRegisterations != null)
            {
                data.Add("VenuesRegisterInfo", JsonMapper.ToJson(rewards.VenueRegisterations));
            }
        }

        if (LifeLineManager.Instance != null && LifeLineManager.Instance.LifeLines != null)
        {
            data.Add("LifeLines", JsonMapper.ToJson(LifeLineManager.Instance.LifeLines));
        }

        var stats = StatsManager.Instance;
        if (stats != null)
        {
            data.Add("PlayerXP", stats.ExperiencePoints);
            data.Add("PlayerLevel", stats.PlayerLevel);
            // Like SetGamePasses, a count below zero is not saved.
            if (stats.GamePasses >= 0)
            {
                data.Add("PlayerPasses", stats.GamePasses);
            }
            data.Add("PlayerHighScore", stats.HighScore);
            data.Add("TotalStars", stats.TotalStars);
            data.Add("TotalGamesPlayed", stats.TotalGamesPlayed);
            data.Add("BonusQuestionsAnswered", stats.BonusQuestionsAnswered);
            if (stats.VenueStars != null)
            {
                data.Add("VenueStars", JsonMapper.ToJson(stats.VenueStars));
            }
            if (stats.SessionDetails != null)
            {
                data.Add("SessionDetails", JsonMapper.ToJson(stats.SessionDetails));
            }
        }

        if (restart)
        {
            Action reload = () => SceneManager.LoadScene("Game");
            UpdateJsonSet(data, reload, reload);
        }
        else
        {
            UpdateJsonSet(data);
        }
    }

    public void UpdateProfileAndRestart()
    {
        UpdateProfile(true);
    }

    /// <summary>
    /// Saves a profile edit. A username another player has goes back to the form; else the
    /// profile shows the change, it is saved and the form closes.
    /// </summary>
    public void UpdateUserInformation(UserInfoChangeRequest model)
    {
        StartLoading();

        new ChangeUserDetailsRequest()
            .SetUserName(model.userName)
            .SetDisplayName(model.firstName)
            .Send((response) =>
            {
                StopLoading();
                if (response.HasErrors)
                {
                    Debug.Log("Changing the user details failed: " + response.Errors.JSON);
                    if (response.Errors.ContainsKey("USERNAME"))
                    {
                        UserInfoChangeRegister.Instance.OnExistingUsername();
                    }
                    else
                    {
                        UserInfoChangeRegister.Instance.ShowError("Error in connection!");
                    }
                    return;
                }

                var profile = ProfileManager.Instance;
                profile.UpdateProfile(model);

                var data = new Dictionary<string, object>();
                data.Add("PlayerUsername", profile.Username);
                data.Add("PlayerFirstName", profile.FirstName);
                data.Add("PlayerName", profile.FirstName);
                data.Add("PlayerLastName", profile.LastName);
                data.Add("PlayerNumber", profile.MobileNumber);
                data.Add("PlayerDOB", profile.BirthDateMonth);
                data.Add("PlayerAge", profile.Age);
                data.Add("PlayerEmail", profile.Email);
                data.Add("PlayerGender", profile.Gender);
                UpdateJsonSet(data);

                var panels = PanelManager.Instance;
                if (panels != null && panels.CurrentPanel == panels.InfoChangePanel)
                {
                    panels.BackFromCurrentPanel();
                }
            });
    }

    #endregion

    #region Leaderboards

    /// <summary>
    /// Fills the global leaderboard with rows "rank*name*score*level", best first.
    /// </summary>
    public void GetGlobalLeaderboard(string shortCode)
    {
        StartLoading();

        new LeaderboardDataRequest()
            .SetLeaderboardShortCode(shortCode)
            .SetEntryCount(100)
            .Send((response) =>
            {
                StopLoading();
                if (response.HasErrors)
                {
                    Debug.Log("Global leaderboard failed: " + response.Errors.JSON);
                    return;
                }

                var leaderboard = GlobalLeaderBoardManager.Instance;
                leaderboard.ClearLeaderboardData();
                foreach (var entry in response.Data)
                {
                    leaderboard.AddLeaderboardData(string.Format("{0}*{1}*{2}*{3}", entry.Rank, entry.UserName, entry.GetNumberValue("SCORE") ?? 0, entry.GetNumberValue("LEVEL") ?? 0));
                }
                leaderboard.CreateItems();
            });
    }

    /// <summary>
    /// Posts the score of the game that ended, with the player's level, to the global leaderboard
    /// (it keeps each player's best).
    /// </summary>
    public void PostFinalScoreToGS()
    {
        new LogEventRequest()
            .SetEventKey(GlobalScoreEvent)
            .SetEventAttribute("SCORE", StatsManager.Instance.Score)
            .SetEventAttribute("LEVEL", StatsManager.Instance.PlayerLevel)
            .Send(LogPostError);
    }

    /// <summary>
    /// Posts the score so far to the current session's leaderboard, the one LeaderboardManager
    /// shows.
    /// </summary>
    public void PostScoreToGS()
    {
        if (string.IsNullOrEmpty(SessionManager.SessionId))
        {
            return;
        }

        new LogEventRequest()
            .SetEventKey(SessionScoreEvent)
            .SetEventAttribute("SCORE", StatsManager.Instance.Score)
            .SetEventAttribute("SID", SessionManager.SessionId)
            .Send(LogPostError);
    }

    /// <summary>
    /// Posts the score so far to the leaderboard of the session's venue.
    /// </summary>
    public void PostVenueScoreToGS()
    {
        var session = SessionManager.CurrentSession;
        if (session == null || string.IsNullOrEmpty(session.VenueID))
        {
            return;
        }

        new LogEventRequest()
            .SetEventKey(VenueScoreEvent)
            .SetEventAttribute("SCORE", StatsManager.Instance.Score)
            .SetEventAttribute("VID", session.VenueID)
            .Send(LogPostError);
    }

    static void LogPostError(LogEventResponse response)
    {
        if (response.HasErrors)
        {
            Debug.Log("Posting the score failed: " + response.Errors.JSON);
        }
    }

    #endregion
}
