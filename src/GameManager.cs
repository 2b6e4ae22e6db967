/*
 * Runs the quiz's screen flow and game state. It fetches question JSON over HTTP, hands the parsed
 * list to QuestionManager, and switches panels between the start, connect, game, lobby and
 * game-over screens. The static GameMode and GameState are shared with other managers, and they
 * steer both the lobby countdown in Update and what happens on resume in OnApplicationPause.
 * Between questions, ShowSessionLobby starts a coroutine that ends the lobby and loads the next
 * question; time spent paused is subtracted from the lobby and that coroutine is rescheduled. Game
 * over unlocks play-count achievements and saves the score and stats remotely, and purchases are
 * matched against the product catalog by platform-specific id.
 */
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PRIROFEN.SDKs.Facebook;

public class GameManager : Singleton<GameManager>
{
    public RectTransform LoadingPanel;

    public Text DebugText;
    public RectTransform SessionExitButton;
    public RectTransform LobbyExitButton;

    //Lobby Timers
    public Slider LobbyTimer;
    public Text StarsText;
    public Image LevelImage;

    /// <summary>
    /// Seconds left in the lobby countdown. Update lowers it every frame while the state is Lobby,
    /// and AddSecondsToLobby subtracts the time the app spent paused.
    /// </summary>
    public float lobbyTimer;
    /// <summary>
    /// Full lobby length, set together with lobbyTimer by SetLobbyTimers. It is the divisor for the
    /// slider percentage, which is why Update requires it to be above zero.
    /// </summary>
    public float totalLobbyTime;
    private float TimeSinceStart = 0;

    //Reconnect addition
    public float RestartsAfterOnPause;

    public static bool IsTriviaNight { get; private set; }

    /// <summary>
    /// Static so other managers can read it without an instance; outside this class it changes only
    /// through SetGameMode.
    /// </summary>
    public static GameMode GameMode { get; private set; }

    /// <summary>
    /// Static shared state; Update, OnApplicationPause and GetAdPreference all branch on it, and
    /// outside this class it changes only through SetGameState.
    /// </summary>
    public static GameState GameState { get; private set; }

    //UsernamePanels
    public RectTransform GamePanel;
    public RectTransform GameoverPanel;

    public RectTransform WaitPanel;
    public RectTransform StartPanel;
    public RectTransform ConnectPanel;
    public RectTransform SetupPanel;
    public RectTransform SingleGameOverPanel;
    public RectTransform InternetErrorPanel;

    //UsernameLobbyPanels And Items
    public Text LobbyTimerText;
    public RectTransform LobbyAdButton;
    public RectTransform LobbyExitPanel;

    public Text ConnectText;
    public Text SPScoreText;
    public Text HighestText;
    public Text AnsweredText;
    public Text LogText;

    public Text WaitTime;
    public Text WaitText;

    public Text ScoreText;
    public Text GameOverText;

    public RectTransform BonusAdPanel;
    public Button SessionLbButton;

    /// <summary>
    /// Shown in WaitText while a quick game's questions are being fetched.
    /// </summary>
    private string fetchingText = "Fetching questions, please wait!";
    /// <summary>
    /// Shown in ConnectText when the question request returns an error.
    /// </summary>
    private string conErrorText = "Error in connection";

    /// <summary>
    /// Becomes true in StartQuiz and is reset to false in Start, so a scene reload clears it; it is
    /// read through IsInGame.
    /// </summary>
    private bool inGame;

    /// <summary>
    /// Passed to UnityAdsManager.ShowAd when the player accepts an ad; it is set from outside
    /// through SetAfterGameFlag.
    /// </summary>
    private bool afterGameAd = false;

    /// <summary>
    /// Handle of the lobby coroutine started by ShowSessionLobby, kept so AddSecondsToLobby can
    /// stop it and reschedule the lobby end.
    /// </summary>
    private Coroutine sessionLobby;
    /// <summary>
    /// Handle of the rescheduled lobby coroutine. It is stopped before a new one starts, so only
    /// one pending lobby end exists at a time.
    /// </summary>
    private Coroutine tempLobby;

    private void Awake()
    {
        // ShowInternetError sets timeScale to 0, and timeScale carries over when Restart reloads
        // the scene. Resetting it here keeps the reloaded scene from staying frozen.
        Time.timeScale = 1f;
    }

    // Use this for initialization
    public void Start()
    {
        GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_GOOD_START");
        // Pushes the stored score into every score label and unlocks any score achievements it
        // already qualifies for.
        UpdateScore();

        // Keeps the device screen from dimming during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Static members survive the scene reload done by Restart, so mode and state are reset
        // here each time the scene starts.
        GameMode = GameMode.None;
        GameState = GameState.PlayerInput;

        inGame = false;
    }

    public void FacebookShare()
    {
        FacebookProfileManager.Instance.ShareLink(20);
    }

    // Update is called once per frame
    public void Update()
    {
        // The countdown runs only in Lobby state with both times positive. When lobbyTimer reaches
        // zero the slider is just hidden; ending the lobby is the job of the hideSessionLobby
        // coroutine.
        if (GameState == GameState.Lobby && totalLobbyTime > 0f && lobbyTimer > 0f)
        {
            LobbyTimer.gameObject.SetActive(true);
            lobbyTimer -= Time.deltaTime;
            var timeInString = Utility.GetTimeInMinutesSeconds(lobbyTimer);
            // If the formatted time comes back as a single character, it is padded with a zero, so
            // "5" becomes "05".
            if (timeInString.Length < 2)
            {
                timeInString = "0" + timeInString;
            }
            LobbyTimerText.text = timeInString;
            // Shows the percentage of the lobby that has elapsed: with a 10 second lobby and 4
            // seconds left, this gives 100 × 6 / 10 = 60.
            LobbyTimer.value = 100f * ((totalLobbyTime - lobbyTimer) / totalLobbyTime);
        }
        else
        {
            LobbyTimer.gameObject.SetActive(false);
        }
    }

    public void StartQuiz()
    {
        // The state is set to Playing before the first question appears, so the resume logic in
        // OnApplicationPause treats the quiz as running.
        GameState = GameState.Playing;
        inGame = true;
        QuestionManager.Instance.ShowFirstQuestion();
    }

    public void SetupVenueScreen()
    {
        PanelManager.Instance.ShowSessionSetupPanel();
        VenueManager.Instance.FindVenues();
    }

    public void Restart()
    {
        // Reloads the "Game" scene, which rebuilds every scene object; Awake and Start then reset
        // the time scale, mode and state.
        SceneManager.LoadScene("Game");
    }

    public void UpdateScore()
    {
        // The bands are cumulative, so every threshold already reached is unlocked. A score of 300
        // unlocks the 50, 100 and 250 achievements, even if the score jumped straight past the
        // lower ones.
        var score = StatsManager.Instance.Score;

        if (score >= 50 && score < 100)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_50_POINTS");
        }
        else if (score >= 100 && score < 250)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_50_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_100_POINTS");
        }
        else if (score >= 250 && score < 500)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_50_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_100_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_250_POINTS");
        }
        else if (score >= 500)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_50_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_100_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_250_POINTS");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_500_POINTS");
        }

        // The same score string feeds the game panel, the game-over panel and the single-player
        // label.
        string scoreText = StatsManager.Instance.Score.ToString();

        ScoreText.text = scoreText;
        GameOverText.text = scoreText;

        SPScoreText.text = "Score: " + scoreText;
    }



    public void ShowGameOver()
    {
        // The counter goes up before the checks, so this game counts. For example, the 7th game
        // unlocks the "once" and "5" achievements.
        StatsManager.Instance.TotalGamesPlayed++;
        var numGames = StatsManager.Instance.TotalGamesPlayed;
        Debug.Log("Gameover numGames: " + numGames);

        if (numGames >= 1 && numGames < 5)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_ONCE");
        }
        else if (numGames >= 5 && numGames < 10)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_ONCE");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_5");
        }
        else if (numGames >= 10 && numGames < 50)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_ONCE");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_5");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_10");
        }
        else if (numGames >= 50)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_ONCE");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_5");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_10");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_PLAYED_50");
        }

        // GameOver is set before the panels change; GetAdPreference later checks this state to
        // decide whether to show XP rewards.
        GameState = GameState.GameOver;

        GameoverPanel.gameObject.SetActive(true);
        GamePanel.gameObject.SetActive(false);

        GameOverText.text = StatsManager.Instance.Score.ToString();

        // The old high score is captured before UpdateHighScore runs, so the new score can still
        // be compared against it.
        int oldHighscore = StatsManager.Instance.HighScore;
        if (GameMode == GameMode.Venue)
        {
            LeaderboardManager.Instance.StartRefresh();
        }
        //--------------------------------------------------------------------------------------IF SINGLE-------------------------------->
        if (GameMode == GameMode.Single)
        {
            StatsManager.Instance.UpdateHighScore();
            SingleGameOverPanel.gameObject.SetActive(true);

            if (StatsManager.Instance.Score > oldHighscore)
            {
                // Reached only when the new score beats the value captured before the update.
                HighestText.text = "You just set a new high score!";
            }
            else if (StatsManager.Instance.Score == oldHighscore && oldHighscore > 0)
            {
                // A tie counts as a match only when the old high score is above zero, so a first
                // game scoring 0 falls through to the plain high-score line.
                HighestText.text = "You have matched your high score!";
            }
            else
            {
                HighestText.text = string.Format("High Score : {0}", StatsManager.Instance.HighScore);
            }
        }
        //-----------------------------------<
        SessionExitButton.gameObject.SetActive(false);
        LobbyExitButton.gameObject.SetActive(false);
        // Sends the final score, the game and star totals and the per-question score to the remote
        // services at the end of every game, whatever the mode.
        GamesparksManager.Instance.PostFinalScoreToGS();
        StatsManager.Instance.SaveTotalGamesPlayedToGS();
        StatsManager.Instance.SaveTotalStarsToGS();
        QuestionManager.Instance.SendQuestionScore();

        LobbyTimer.gameObject.SetActive(false);
        LobbyExitPanel.gameObject.SetActive(true);
        PanelManager.Instance.ShowGameOverScreen();
    }

    public void ShowSessionLobby()
    {
        // Lobby state turns on the countdown in Update and selects the lobby branch in
        // OnApplicationPause.
        GameState = GameState.Lobby;

        GamePanel.gameObject.SetActive(false);
        // The game-over panel is reused as the lobby screen and shows the current score.
        GameoverPanel.gameObject.SetActive(true);
        GameOverText.text = StatsManager.Instance.Score.ToString();
        LobbyExitButton.gameObject.SetActive(false);

        // Must run before the frame's Update; otherwise the countdown sees zero times and keeps
        // the slider hidden.
        SetLobbyTimers();


        // The handle is kept so AddSecondsToLobby can stop this exact coroutine after a pause.
        sessionLobby = StartCoroutine(hideSessionLobby());

        LeaderboardManager.Instance.StartRefresh();
    }

    public void HideSessionLobby()
    {
        GameState = GameState.Playing;

        GamePanel.gameObject.SetActive(true);
        GameoverPanel.gameObject.SetActive(false);

        // Stops the leaderboard refresh that ShowSessionLobby started.
        LeaderboardManager.Instance.StopRefresh();
    }

    public void StartFetchQuestions(float t)
    {
        // Fetches with the current GameMode, then waits t more seconds after the response before
        // starting the game.
        StartCoroutine(FetchQuestions(GameMode, t));
    }

    public void StartQuickGame()
    {
        // Single mode is set first, so the image loader and FetchQuestions both take the
        // single-player path.
        GameMode = GameMode.Single;
        ImageLoader.Instance.ShowImagesByMode(GameMode);
        QuestionManager.Instance.ResetList();
        WaitText.text = fetchingText;
        StartCoroutine(FetchQuestions(GameMode));
        PanelManager.Instance.ShowConnectPanel();
    }



    public void CancelSessionRequest()
    {
        PanelManager.Instance.ShowExitGamePanel();
    }

    IEnumerator FetchQuestions(GameMode mode, float remainingTimeInSeconds = 0)
    {
        WWWForm form = new WWWForm();
        form.AddField("Json", "Json");
        WWW request;
        // Single mode posts to the endless-question endpoint. Every other mode also sends the
        // current session's id, which requires SessionManager.CurrentSession to be set.
        if (mode == GameMode.Single)
        {
            request = new WWW("http://quiz-host.example/endless.php", form);
            SessionLbButton.interactable = false;
        }
        else
        {
            form.AddField("SessionID", SessionManager.CurrentSession.SessionId);
            request = new WWW("http://quiz-host.example/fetchQuestions.php", form);
            SessionLbButton.interactable = true;
        }

        yield return request;
        // On success, the old question list is cleared before the new JSON is parsed, so questions
        // from an earlier round are not mixed in.
        if (request.isDone && string.IsNullOrEmpty(request.error))
        {
            Debug.Log("Request Sent Successfully: " + request.text);
            QuestionManager.Instance.ResetList();
            FormatQuestions(request.text);
        }
        else if (!string.IsNullOrEmpty(request.error))
        {
            // On error, the error panel appears and time is frozen through ShowInternetError.
            ShowInternetError();
            ConnectText.text = conErrorText;
            Debug.Log("Error while fetching questions: " + request.error);
        }

        // Waits out the remaining time in scaled frame time, counted from when the response
        // arrives; with the default of 0 the game starts at once. StartGame is reached after
        // either outcome.
        while (remainingTimeInSeconds > 0f)
        {
            remainingTimeInSeconds -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        StartGame();
    }

    private void StartGame()
    {
        // The shutter animation plays only in single mode; then the waiting panels are hidden and
        // the first question is shown through StartQuiz.
        GamePanel.gameObject.SetActive(true);
        var animator = GamePanel.GetComponent<Animator>();
        if (GameMode == GameMode.Single)
        {
            animator.Play("GamePanelShutter");
        }
        StartPanel.gameObject.SetActive(false);
        WaitPanel.gameObject.SetActive(false);
        ConnectPanel.gameObject.SetActive(false);
        StartQuiz();
    }

    private void FormatQuestions(string text)
    {
        // Rewards and quiz state are reset even when the text is empty; in that case the quiz is
        // left initialised with no new questions set.
        StatsManager.Instance.ResetRewards();
        QuestionManager.Instance.InitializeQuiz();
        if (!String.IsNullOrEmpty(text))
        {
            // The text is expected to be a JSON array, and each element maps to one QuestionModel.
            List<QuestionModel> allJsonResults = JsonMapper.ToObject<List<QuestionModel>>(text);
            QuestionManager.Instance.SetQuestions(allJsonResults);
        }
    }

    public void StopAll()
    {
        // Affects only this object's coroutines and pending Invoke calls, including any lobby or
        // fetch coroutine.
        StopAllCoroutines();
        CancelInvoke();
    }

    public void StopEverything()
    {
        // Calls StopAll on the other managers but not on this one.
        QuestionManager.Instance.StopAll();
        VenueManager.Instance.StopAll();
        VenueStarsManager.Instance.StopAll();
        RewardsManager.Instance.StopAll();
        CategoryManager.Instance.StopAll();

        LeaderboardManager.Instance.StopAll();
        GlobalLeaderBoardManager.Instance.StopAll();
        StatsManager.Instance.StopAll();
    }

    public void Skip()
    {
        CancelInvoke();
    }

    //On Share btn clicked
    public void ShareScreenshot()
    {
        // Reads the current session's short name, so a session must exist. The text embeds the
        // venue name and the current score.
        ShareImage.Instance.shareImage("I just played Smash Trivia at " + SessionManager.CurrentSession.ShortName + " and scored " + StatsManager.Instance.Score + ".  Think you’re smarter than me? Let’s play and see. There are Rewards and it’s all FREE!");
    }
    /// <summary>
    /// Wall-clock time at the moment the app was paused; on resume it is compared with resumeTime.
    /// </summary>
    DateTime pauseTime;
    DateTime resumeTime;


    void OnApplicationPause(bool pauseStatus)
    {
        // Unity passes true when the app goes to the background and false when it comes back.
        if (pauseStatus)
        {
            pauseTime = System.DateTime.Now;

        }

        if (!pauseStatus)
        {
            Debug.Log("State : " + GameState);

            resumeTime = System.DateTime.Now;
            // Seconds spent away; for example, a pause of 45 seconds gives diff = 45.
            var diff = (resumeTime - pauseTime).TotalSeconds;
            Debug.Log("diff " + diff);
            switch (GameState)
            {
                // While a question is running, a pause longer than RestartsAfterOnPause reloads
                // the scene. Otherwise the time away is applied to the question timer.
                case GameState.Playing:
                    {
                        if (diff > RestartsAfterOnPause)
                        {
                            Restart();
                        }
                        QuestionManager.Instance.AddSecondsToTimer(diff);
                    }
                    break;
                case GameState.Waiting:
                    {
                        if (diff > RestartsAfterOnPause)
                        {
                            Restart();
                        }
                        QuestionManager.Instance.AddSecondsToTimer(diff);
                    }
                    break;
                // From the menu, the scene is reloaded on every resume, whatever the length of the
                // pause.
                case GameState.Menu:
                    {
                        Restart();
                    }
                    break;
                // In the lobby, the time away is taken off the lobby countdown, which may end the
                // lobby at once.
                case GameState.Lobby:
                    {
                        if (diff > RestartsAfterOnPause)
                        {
                            Restart();
                        }
                        AddSecondsToLobby(diff);
                    }
                    break;
                // During category selection, the session is set up again; any other state is left
                // as it was.
                case GameState.CategorySelect:
                    {
                        SessionManager.Instance.SetupSession();
                    }
                    break;
                default:
                    break;
            }
        }
    }

    IEnumerator hideSessionLobby()
    {
        // WaitForSeconds counts scaled time, so this wait stops while timeScale is 0. After the
        // full lobby length it ends the lobby and loads the next question.
        yield return new WaitForSeconds(TimeManager.SessionLobbyInSeconds);
        Debug.Log("hideSessionLobby without interrupt");
        HideSessionLobby();
        QuestionManager.Instance.LoadNextQuestion();
    }
    /// <summary>
    /// Same as hideSessionLobby, but with an explicit delay; used when the lobby end is
    /// rescheduled.
    /// </summary>
    public IEnumerator hideSessionLobbyWithInterrupt(float delay)
    {

        yield return new WaitForSeconds(delay);
        Debug.Log("hideSessionLobby with interrupt");
        HideSessionLobby();
        QuestionManager.Instance.LoadNextQuestion();
    }

    /// <summary>
    /// Applies the paused seconds to the lobby. If they exceed the time left, the lobby ends now
    /// and the excess goes to the question timer: with 4 left and 10 paused, 6 seconds go to the
    /// question timer. Otherwise the pending lobby end is rescheduled at the reduced time.
    /// </summary>
    public void AddSecondsToLobby(double seconds)
    {
        Debug.Log("lobbyTimer " + lobbyTimer + "seconds " + seconds);
        if (lobbyTimer - (float)seconds < 0)
        {
            Debug.Log("Not Stopped");
            float StartTimerWith = (float)seconds - lobbyTimer;
            lobbyTimer = 0;
            // Stops the original and any rescheduled lobby coroutine, so the next question is not
            // loaded twice. It also stops every other coroutine on this object.
            StopAllCoroutines();
            HideSessionLobby();
            QuestionManager.Instance.LoadNextQuestion();
            QuestionManager.Instance.AddSecondsToTimer(StartTimerWith);
        }
        else
        {
            Debug.Log("coroutine stopped");
            // Needs sessionLobby to be set, which means ShowSessionLobby must have run first.
            StopCoroutine(sessionLobby);
            if (tempLobby != null)
            {
                StopCoroutine(tempLobby);
            }
            lobbyTimer -= (float)seconds;
            // Reschedules the lobby end to match the reduced lobbyTimer: with 20 seconds left and
            // 5 paused, the lobby ends in 15.
            tempLobby = StartCoroutine(hideSessionLobbyWithInterrupt(lobbyTimer));
        }
    }

    public void StopAllRoutines()
    {
        StopAllCoroutines();
    }
    public void HideLobbyIE(float delay)
    {
        // Ends the lobby and loads the next question after delay seconds; the handle is not
        // stored.
        StartCoroutine(hideSessionLobbyWithInterrupt(delay));
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void ExitQuiz()
    {
        // Stops the other managers' routines, then returns to the start panel.
        StopEverything();
        PanelManager.Instance.ShowStartPanel();
    }

    public void ShowInternetError()
    {
        if (InternetErrorPanel != null)
        {
            InternetErrorPanel.gameObject.SetActive(true);
        }
        // Setting timeScale to 0 freezes scaled deltaTime, so the lobby countdown, the fetch wait
        // and WaitForSeconds all halt until the scene reloads.
        Time.timeScale = 0;
    }

    public void GetAdPreference(bool answer)
    {
        Debug.Log("GameState: " + GameState.ToString());
        // Accepting stores the ad preference and shows an ad, flagged with afterGameAd. Declining
        // at game over shows the XP rewards directly. The bonus panel closes either way.
        if (answer)
        {
            PlayerPrefs.SetInt("GiveAdExperience", 1);
            UnityAdsManager.Instance.ShowAd(afterGameAd);
        }
        else if (GameState == GameState.GameOver)
        {
            StatsManager.Instance.ShowXPRewards();
        }
        BonusAdPanel.gameObject.SetActive(false);
    }

    public bool IsInGame()
    {
        return inGame;
    }

    //Setters
    public static void SetGameMode(GameMode newMode)
    {
        GameMode = newMode;
    }

    public static void SetGameState(GameState newState)
    {
        GameState = newState;
    }

    //Others

    public VenuesResponse GetCurrentVenue()
    {
        // Returns the current venue only in Venue mode; every other mode gets the home venue.
        if (GameMode == GameMode.Venue)
        {
            return VenueManager.Instance.GetCurrentVenue();
        }
        return VenueManager.Instance.GetHomeVenue();
    }

    public void SetLobbyTimers()
    {
        // Both values are set equal, so the slider starts at 0% and the countdown starts from the
        // full session lobby length.
        lobbyTimer = totalLobbyTime = TimeManager.SessionLobbyInSeconds;
    }

    public void OpenLink(string link)
    {
        Application.OpenURL(link);
    }

    //LoadingPanel
    public void StartLoading()
    {
        // Checked for null, so a scene without a loading panel ignores the call.
        if (LoadingPanel != null && LoadingPanel.gameObject != null)
        {
            LoadingPanel.gameObject.SetActive(true);
        }
    }
    public void StopLoading()
    {
        if (LoadingPanel != null && LoadingPanel.gameObject != null)
        {
            LoadingPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Must be started as a coroutine. It waits about 4 seconds of scaled frame time, then hides
    /// the loading panel if it is still active.
    /// </summary>
    public IEnumerator HideLoading()
    {
        float time = 4f;
        float temp = 0f;
        while (temp < time)
        {
            yield return new WaitForEndOfFrame();
            temp += Time.deltaTime;
        }
        if (LoadingPanel.gameObject.activeSelf)
        {
            LoadingPanel.gameObject.SetActive(false);
        }
    }

    public bool GetAfterGameFlag()
    {
        return afterGameAd;
    }

    public void SetAfterGameFlag(bool flag)
    {
        afterGameAd = flag;
    }

    //On Successfull Purchase Delegate
    public void PurchaseSuccess(string productId)
    {
        // Matches the store's product id exactly, with case-sensitive comparison, against each
        // catalog entry's platform-specific id. An id not in the catalog returns with no effect.
        IAPProduct purchase = IAPProduct.GetStoreItems().FirstOrDefault(x => string.Compare(x.PlatformSpecificId, productId, false) == 0);

        if (purchase == null)
        {
            return;
        }

        // Each matched type grants one item; for example, lifeline5050_quantity1 adds a single
        // 50/50 lifeline.
        switch (purchase.Type)
        {
            case IAPProductsType.energypass_quantity10:
                StatsManager.Instance.AddPlayerPass(10);
                break;

            case IAPProductsType.lifeline5050_quantity1:
                LifeLineManager.Instance.AddLifeLine(LifeLineType.L5050);
                break;

            case IAPProductsType.lifelineswap_quantity1:
                LifeLineManager.Instance.AddLifeLine(LifeLineType.LSWAP);
                break;

            case IAPProductsType.xpboost_quantity1:
                StatsManager.Instance.StartBoostTime();
                break;

            default:
                break;
        }
    }

    //On Purchase Failed Delegate
    public void PurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

    public float GetTimeSinceStart()
    {
        return TimeSinceStart;
    }

    public void SetTriviaNight(bool triviaNight)
    {
        IsTriviaNight = triviaNight;
    }

    public void Test()
    { }

}
