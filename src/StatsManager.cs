/*
 * Tracks the player's score, experience, level, stars, contest passes, XP boost and daily login
 * streak, and keeps them in step with the GameSparks profile and the on-screen UI. Initialize
 * reads every stored value from GamesparksManager.Instance.GSProfile. During play, AddScore and
 * SetScore change the score. At game end, CalculateXP computes and caches the reward and records
 * the session and its stars, ShowXPRewards displays the cached values, and UpdatePlayerExperience
 * animates and commits the XP. Most setters write the changed value back to the profile through
 * UpdateJsonSet and often also to PlayerPrefs. Update runs the boost countdown every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles all the game statistics.
/// </summary>
public class StatsManager : Singleton<StatsManager>
{
    /// <summary>
    /// Either 1 (normal) or 2 (boosted). SetBoost and ResetBoost are the only writers, and
    /// CalculateXP multiplies the finished reward by this value.
    /// </summary>
    int XPBoostMultiplier = 1;
    public DateTime CurrentLoginTime;
    public DateTime PreviousLoginTime;
    public float LoginDays;
    public RectTransform RegisterButton;
    public RectTransform XPPanel;
    public Text EndGameRewardXPText;
    public Text MainMenuXPText;
    /// <summary>
    /// Length of a purchased XP boost: 1800 seconds, which is 30 minutes.
    /// </summary>
    const double xpBoostTimeInSeconds = 1800;
    public Text AdBonusText;

    public Text XPBoostTimerText;
    public Text XPBoostMultiplierText;
    public RectTransform FirstGameInfo;
    public Slider EndGameXpSlider;
    public Slider HomeScreenXPSlider;
    public Text PassesText;
    /// <summary>
    /// XP granted for each watched advertisement, added at once and also totalled in
    /// adXpAccumulated for the reward screen.
    /// </summary>
    const int AdExperience = 30;
    /// <summary>
    /// Pass count given on the first login instead of loading PlayerPasses from the profile.
    /// </summary>
    const int passesOnRegisteration = 3;
    /// <summary>
    /// Ad XP earned since the last reward screen. SetXPText shows it and then sets it back to zero.
    /// </summary>
    int adXpAccumulated = 0;
    /// <summary>
    /// Set in Start to either an empty string or the registration prompt, depending on the current
    /// venue's reward registration.
    /// </summary>
    string postText;
    public Text StarText;

    public int ExperiencePoints { get; private set; }

    /// <summary>
    /// Computed on every read, so it always reflects the current VenueStars list rather than a
    /// cached number.
    /// </summary>
    public int AvailableStarCount
    {
        get
        {
            return GetStarCount();
        }
    }

    public int TotalStarCount
    {
        get
        {
            return GetTotalStarCount();
        }
    }

    public int BonusQuestionsAnswered { get; set; }
    public int TotalStars { get; set; }
    public int TotalGamesPlayed { get; set; }
    public int PlayerLevel { get; private set; }

    /// <summary>
    /// Gets the current score.
    /// </summary>
    /// <value>The score.</value>
    public int Score { get; private set; }

    /// <summary>
    /// Gets the high score.
    /// </summary>
    /// <value>The high score.</value>
    public int HighScore { get; private set; }

    /// <summary>
    /// Filled by SetRequiredXp each time experience changes.
    /// </summary>
    public int RequiredExperiencePoints { get; private set; }

    /// <summary>
    /// How much a right answer is worth before its time bonus.
    /// </summary>
    /// <value>The base score.</value>
    public int BaseScore
    {
        // Fixed at 20. AddRightAnswerScore adds the time bonus on top, so a bonus of 7 scores 27.
        get { return 20; }
    }

    public int GamePasses { get; private set; }

    /// <summary>
    /// Gets the venue stars.
    /// </summary>
    /// <value>The venue stars.</value>
    public List<VenueStars> VenueStars { get; private set; }
    public List<SessionDetails> SessionDetails { get; private set; }

    /// <summary>
    /// Stays at DateTime's default until LoadBoostFromGS or a successful StartBoostTime sets it.
    /// While it is in the past, DecreaseBoostTime keeps the boost off.
    /// </summary>
    public DateTime BoostEndingTime { get; private set; }

    public static StatsManager Instance { get; private set; }

    /// <summary>
    /// Called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        // Creating the lists here gives the getters and loaders a non-null list before any profile
        // data arrives. Loaders that find no data leave these empty lists in place.
        VenueStars = new List<VenueStars>();
        SessionDetails = new List<SessionDetails>();
        // Only the first instance claims the static slot. A later copy keeps running but is not
        // reachable through Instance.
        if (Instance == null)
            Instance = this;
    }


    /// <summary>
    /// Called after the loading is done
    /// </summary>
    public void Start()
    {
        // postText becomes empty only when a current venue exists and its reward registration is
        // incomplete. With no venue, or with registration complete, it holds the registration
        // message.
        this.postText = (VenueManager.Instance.GetCurrentVenue() != null && !RewardsPlatform.Instance.IsRewardRegComplete(VenueManager.Instance.GetCurrentVenue().venueId)) ? string.Empty : "To claim the rewards, please proceed to the full registration!";
    }

    /// <summary>
    /// Loads all profile-backed stats and prepares the UI. The call order matters, as the following
    /// comments explain.
    /// </summary>
    public void Initialize(){
        // Login days must be loaded before the login time, because LoadLoginTimeFromGS runs
        // CheckNumofLogins, which increments or resets the loaded LoginDays value.
        LoadLoginDaysFromGS();
        LoadLoginTimeFromGS();
        BonusQuestionsAnsweredFromGS();
        LoadTotalGamesPlayedFromGS();
        LoadTotalStarsFromGS();
        LoadBoostFromGS();
        LoadSessionDetailsFromGS();
        LoadVenueStarsFromGS();
        LoadXPFromGS();
        // Started after LoadXPFromGS so that the home slider animates toward the loaded
        // experience, not zero.
        StartCoroutine(AnimateXpOnLoad());

        LoadHighScoreFromGS();
        // A first login starts with the registration allowance of 3 passes. It ignores any stored
        // pass count and saves the 3 through SetGamePasses.
        if(GamesparksManager.Instance.IsFirstLogin){
            this.SetGamePasses(passesOnRegisteration);
        }else{
            LoadGamePassesFromGS();
        }
    }


    /// <summary>
    /// Grants the ad XP at once through AddExperiencePoints and sets the GiveAdExperience flag. It
    /// then pushes the profile so the gain survives even if the reward screen is never shown.
    /// </summary>
    public void GiveAdvertisementXpBonus() {
        GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_WATCH_ADVERT");
        this.AddExperiencePoints(AdExperience);
        this.adXpAccumulated += AdExperience;
        PlayerPrefs.SetInt("GiveAdExperience", 1);
        GamesparksManager.Instance.UpdateProfile(false);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update()
    {
        this.DecreaseBoostTime();
    }

    /// <summary>
    /// Calculates the score that the player should be rewarded for completing the game.
    /// </summary>
    public int CalculateXP()
    {

        // Reads the answer counts of the finished game from QuestionManager.
        var rightCount = QuestionManager.Instance.RightCount;
        var wrongCount = QuestionManager.Instance.WrongCount;
        int cumulativeXP = 0;

        // With no answers at all, the session is still recorded and stars are still evaluated, but
        // the method returns 0 without changing lastSessionReward.
        if (rightCount == 0 && wrongCount == 0)
        {
            this.SaveSessionAndRewardStars();
            return cumulativeXP;
        }

        // Venue games start with a flat bonus of 20. Other modes get 0.
        cumulativeXP += GetGameBonus();

        // Worked example in Venue mode with 8 right answers: 20 + 6×10 + 2×10×2 = 120, then ×2
        // under a boost = 240. The same 8 answers in another mode give 0 + 6×1 + 2×1×1 = 8.
        if (rightCount > 6)
        {
            cumulativeXP += 6 * GetQuestionXP();
            cumulativeXP += (rightCount - 6) * GetQuestionXP() * GetBonusQuestionXPFactor();
        }
        else
        {
            cumulativeXP += rightCount * GetQuestionXP();
        }

        // The boost multiplies the whole total, including the game bonus.
        cumulativeXP *= GetBoost();


        // Runs after the XP sum, so the session it records and the stars it awards belong to the
        // game just scored.
        SaveSessionAndRewardStars();

        // Cached for ShowXPRewards, which runs later and reads this value instead of
        // recalculating.
        this.lastSessionReward = cumulativeXP;

        return cumulativeXP;
    }

    public int GetBoost()
    {
        return XPBoostMultiplier;
    }

    public void SetBoost()
    {
        XPBoostMultiplier = 2;
    }

    public void ResetBoost()
    {
        XPBoostMultiplier = 1;
    }

    /// <summary>
    /// Records the finished game, then awards stars only for Venue mode with a known venue. It
    /// always refreshes the star label and pushes the profile afterward.
    /// </summary>
    private void SaveSessionAndRewardStars()
    {
        VenuesResponse venue = GameManager.Instance.GetCurrentVenue();

        // The session is saved before AwardStars and IsLoyalPlayer run, so their "today" counts
        // already include this game.
        SaveCompletedSession(venue);

        var earnedStars = 0;
        if (GameManager.GameMode == GameMode.Venue && venue != null)
        {
            // Trivia night gives 0 stars. Otherwise a game within the daily limit gives 1 star, or
            // 2 if the player qualifies as loyal. A game over the limit gives 0.
            earnedStars = GameManager.IsTriviaNight ? 0 : (AwardStars(venue) ? (IsLoyalPlayer(venue) ? 2 : 1) : 0);
            this.lastSessionStars = earnedStars;
            TotalStars += earnedStars;
            Debug.Log("Stars Awared now total: " + TotalStars);
            // The star tiers are cumulative. For example, a total of 12 unlocks the 1, 5 and 10
            // achievements on every qualifying game, not only when the threshold is first crossed.
            if (TotalStars >= 1 && TotalStars < 5){
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_1");
            }
            if (TotalStars >=5 && TotalStars <10) {
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_1");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_5");
            }
            if (TotalStars >= 10 && TotalStars < 20) {
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_1");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_5");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_10");
            }
            if (TotalStars >= 20)
            {
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_1");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_5");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_10");
                GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_STARS_20");
            }
            SaveTotalStarsToGS();
            // Called even when earnedStars is 0, so the per-venue record and the rewards-platform
            // call still happen.
            AddVenueStars(venue, earnedStars);
        }
        GameManager.Instance.StarsText.text = this.AvailableStarCount.ToString();

        GamesparksManager.Instance.UpdateProfile(false);
    }

    /// <summary>
    /// Shows the end-game panel using the XP and stars cached by CalculateXP. CalculateXP must
    /// therefore run first in the same game, or the previous game's values appear.
    /// </summary>
    public void ShowXPRewards()
    {
        this.SetXPText(this.lastSessionReward, this.lastSessionStars);
        XPPanel.gameObject.SetActive(true);
        XPPanel.GetComponent<Animator> ().Play ("GamePanelShutter");
        var venue = VenueManager.Instance.GetCurrentVenue();
        // The registration button appears only for Venue games at a venue whose reward
        // registration is unfinished.
        if (GameManager.GameMode == GameMode.Venue && venue != null && !RewardsPlatform.Instance.IsRewardRegComplete(venue.venueId)) {
            RegisterButton.gameObject.SetActive (true);
        } else {
            RegisterButton.gameObject.SetActive (false);
        }
        GameManager.Instance.GameoverPanel.gameObject.SetActive(false);
        // Exactly one recorded session means the game just saved was the player's first, so the
        // first-game info panel is shown.
        if (SessionDetails != null && SessionDetails.Count == 1) {
            FirstGameInfo.gameObject.SetActive (true);
        }
    }

    /// <summary>
    /// A game counts as loyal only when it is the player's first Venue game at this venue today and
    /// there is a Venue session at the same venue on the same calendar date seven days earlier.
    /// </summary>
    private bool IsLoyalPlayer(VenuesResponse currentVenue)
    {
        // The number of games played by the player in this venue on a day is one week apart.
        var gameCountToday = SessionDetails.Count(x => x.VenueId == currentVenue.venueId && Utility.AreDatePartsEqual(DateTime.Now, x.Date) && x.Mode == GameMode.Venue);

        // A count of 1 is this game itself, because it was saved beforehand. Any higher count
        // means an earlier game today, which rules out the loyalty bonus.
        if (gameCountToday > 1)
            return false;

        if (SessionDetails.Count(x => x.VenueId == currentVenue.venueId && Utility.AreDatePartsEqual(x.Date, DateTime.Now.AddDays(-7)) && x.Mode == GameMode.Venue) > 0)
            return true;
        
        return false;
    }

    /// <summary>
    /// Appends a session stamped with the current local time and persists the whole list. In Venue
    /// mode the venue must be non-null, because its venueId is read. Other modes store an empty
    /// VenueId.
    /// </summary>
    private void SaveCompletedSession(VenuesResponse venue)
    {
        if (SessionDetails == null)
            SessionDetails = new List<SessionDetails>();

        var gameMode = GameManager.GameMode;
        SessionDetails.Add(new SessionDetails((gameMode == GameMode.Venue) ? venue.venueId : string.Empty, DateTime.Now, gameMode));

        SaveSessionDetailsToGS();
    }

    /// <summary>
    /// The list is stored as a single JSON string under SessionDetails. LoadSessionDetailsFromGS
    /// reads that same shape back.
    /// </summary>
    public void SaveSessionDetailsToGS()
    {
        string serializedSessions = JsonMapper.ToJson(SessionDetails);

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("SessionDetails", serializedSessions);
        GamesparksManager.Instance.UpdateJsonSet(data);

    }

    /// <summary>
    /// Limits starred games per venue per day. Today's count already includes the current session,
    /// hence the +1. With MaxStarsPerDay = 3, the third game today counts 3 (&lt; 4) and earns
    /// stars, while the fourth counts 4 and does not.
    /// </summary>
    public bool AwardStars(VenuesResponse currentVenue)
    {

        // Is max star count for this venue exceeded?
        if (SessionDetails.Count(x => Utility.AreDatePartsEqual(DateTime.Now, x.Date) && x.Mode == GameMode.Venue && x.VenueId == currentVenue.venueId) >=
            currentVenue.MaxStarsPerDay + 1)
            return false;


        return true;
    }

    public void SetSessionDetails(List<SessionDetails> sessionDetails)
    {

        SessionDetails = sessionDetails;

    }

    /// <summary>
    /// Replaces the list, refreshes the star label, rebuilds the star list items and shows them if
    /// the stars panel is open. It then writes the list back to the profile, so loading also
    /// triggers a save.
    /// </summary>
    public void SetVenueStars(List<VenueStars> venueStars)
    {

        VenueStars = venueStars;

        GameManager.Instance.StarsText.text = this.GetStarCount().ToString();
        VenueStarsManager.Instance.CreateItems();
        if (PanelManager.Instance.StarsPanel.gameObject.activeSelf)
        {
            VenueStarsManager.Instance.ShowVenueStars();
        }

        SaveVenueStarsToGS();
    }

    /// <summary>
    /// Adds the count to the matching venue entry or creates a new one. It then reports the same
    /// count to the rewards platform through a coroutine owned by this component.
    /// </summary>
    public void AddVenueStars(VenuesResponse venue, int count = 1)
    {
        if (VenueStars == null)
            VenueStars = new List<VenueStars>();

        // Venue ids are matched case-insensitively here, unlike the exact comparisons in
        // GetStarCount and GetVenueStarsByVenueId.
        var venueStars = VenueStars.FirstOrDefault(x => string.Compare(x.VenueId, venue.venueId, true) == 0);

        if (venueStars == null)
        {
            // A new entry uses the venue description for both its Venue and Description fields.
            VenueStars.Add(new VenueStars()
            {
                Venue = venue.description,
                Description = venue.description,
                VenueId = venue.venueId,
                AvailableStars = count
            });
        }
        else
        {
            VenueStars.FirstOrDefault(x => string.Compare(x.VenueId, venue.venueId, true) == 0).AvailableStars += count;
        }

            Debug.Log("venue: " + venue.venueId);
            StarCountUpdate starCountUpdate = new StarCountUpdate(RewardsPlatform.Instance.RewardsProfile.RPPlayerId, venue.venueId, count);
            // Because this coroutine runs on StatsManager, StopAll also stops it.
            StartCoroutine(RewardsPlatform.Instance.EarnStars(starCountUpdate));
    }


    /// <summary>
    /// Gets the total star count.
    /// </summary>
    /// <returns>The total star count.</returns>
    public int GetTotalStarCount()
    {
        // Sums each entry's TotalStars field, which is separate from the AvailableStars that
        // GetStarCount adds up.
        return VenueStars.Sum(x => x.TotalStars);
    }

    /// <summary>
    /// Gets the available star count.
    /// </summary>
    /// <returns>The available star count.</returns>
    /// <param name="venueId">Venue identifier.</param>
    public int GetStarCount(string venueId = null)
    {
        // A null or empty list reads as 0 stars.
        if (this.VenueStars == null || this.VenueStars.Count <= 0)
            return 0;

        // With no venue id, the result is the available stars across all venues. With an id, it is
        // that one venue's available stars, matched exactly.
        if (string.IsNullOrEmpty(venueId))
        {
            return VenueStars.Sum(x => x.AvailableStars);
        }
        else
        {
            return VenueStars.FirstOrDefault(x => x.VenueId == venueId).AvailableStars;
        }
    }
    /// <summary>
    /// Cached by CalculateXP and SaveSessionAndRewardStars for the reward screen.
    /// ResetScoreForNewGame clears all three.
    /// </summary>
    int lastSessionReward;
    int lastSessionStars;
    /// <summary>
    /// Set once AnimateXp commits the reward, so UpdatePlayerExperience cannot apply the same
    /// game's XP twice. ResetRewards and ResetScoreForNewGame clear it.
    /// </summary>
    bool rewardedForThisSession = false;
    /// <summary>
    /// Sets the reward texts.
    /// </summary>
    /// <param name="rewardXP">Reward xp.</param>
    /// <param name="stars">Stars.</param>
    private void SetXPText(int rewardXP, int stars)
    {
        // The ad flag is cleared along with the accumulated ad XP, so each reward screen shows an
        // ad bonus only once.
        StarText.text = string.Format("+{0}", stars);
        EndGameRewardXPText.text = string.Format("+{0}", rewardXP);
        AdBonusText.text = string.Format("+{0}", adXpAccumulated);

        PlayerPrefs.DeleteKey("GiveAdExperience");
        adXpAccumulated = 0;
    }
    /// <summary>
    /// Restart this instance.
    /// </summary>
    public void Restart()
    {
        GameManager.Instance.Restart();
    }

    /// <summary>
    /// Gets the score for a single correct answer.
    /// </summary>
    /// <returns>The score.</returns>
    private static int GetQuestionXP()
    {
        // A right answer is worth 10 XP in Venue mode and 1 XP in any other mode.
        switch (GameManager.GameMode)
        {
            case GameMode.Venue:
                return 10;
            default:
                return 1;
        }
    }

    private static int GetEarnedStar()
    {
        switch (GameManager.GameMode)
        {
            case GameMode.Venue:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// In Venue mode, right answers beyond the sixth are worth double. Other modes use a factor of
    /// 1.
    /// </summary>
    private static int GetBonusQuestionXPFactor()
    {
        switch (GameManager.GameMode)
        {
            case GameMode.Venue:
                return 2;
            default:
                return 1;
        }
    }

    private static int GetGameBonus()
    {
        switch (GameManager.GameMode)
        {
            case GameMode.Venue:
                return 20;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Called every frame from Update. While the boost is active it shows the remaining time as
    /// whole minutes and seconds. For example, 125.7 s left gives minutes 2 and seconds 5.
    /// </summary>
    public void DecreaseBoostTime()
    {
        if (DateTime.Now < BoostEndingTime)
        {
            var totalSeconds = (BoostEndingTime - DateTime.Now).TotalSeconds;
            XPBoostTimerText.text = (int)(totalSeconds/60) + ":" + (int)( totalSeconds%60);
            XPBoostMultiplierText.gameObject.SetActive(true);
            XPBoostTimerText.gameObject.SetActive(true);


        }
        else
        {
            // Once the end time passes, the multiplier drops back to 1 on the next frame, so an
            // expired boost never applies to CalculateXP.
            ResetBoost();
            XPBoostMultiplierText.gameObject.SetActive(false);
            XPBoostTimerText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Adds a right answer's score: the base score and the time bonus.
    /// </summary>
    /// <param name="timeBonus">Time bonus.</param>
    public void AddRightAnswerScore(int timeBonus)
    {
        AddScore(BaseScore + timeBonus);
    }

    /// <summary>
    /// Sets the score.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetScore(int value)
    {
        // Unlike AddScore, this also tells GameManager to refresh its score display.
        Score = value;
        GameManager.Instance.UpdateScore();
    }

    /// <summary>
    /// Whenever experience points are added, this occurs afterwards
    /// </summary>
    /// <param name="xp">Xp.</param>
    public void SetExperiencePoints(int xp)
    {
        // The new XP is cached in PlayerPrefs. The level and next-level requirement are then
        // derived from it, which can unlock level achievements and swap badge sprites.
        this.ExperiencePoints = xp;
        PlayerPrefs.SetInt("PlayerXP", ExperiencePoints);

        this.SetLevel();
        this.SetRequiredXp();
    }

    /// <summary>
    /// Saves the bonus question count to GS.
    /// </summary>
    public void SaveBonusQuestionsAnsweredToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("BonusQuestionsAnswered", BonusQuestionsAnswered);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    /// <summary>
    /// Saves the total star count to GS.
    /// </summary>
    public void SaveTotalStarsToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("TotalStars", TotalStars);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    /// <summary>
    /// Saves the number of total games played to GS.
    /// </summary>
    public void SaveTotalGamesPlayedToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("TotalGamesPlayed", TotalGamesPlayed);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    /// <summary>
    /// Saves the experience points to gs.
    /// </summary>
    private void SaveXPToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("PlayerXP", this.ExperiencePoints);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    private void SaveLoginTimeToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("LoginTime", this.CurrentLoginTime);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    private void SaveLoginDaysToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("LoginDays", this.LoginDays);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    /// <summary>
    /// Awards experience points to the player.
    /// </summary>
    /// <param name="addition">Addition.</param>
    public void AddExperiencePoints(int addition)
    {
        // Routes through SetExperiencePoints so that level, badges and required XP stay consistent
        // with the new total.
        var xpSum = this.ExperiencePoints + addition;
        this.SetExperiencePoints(xpSum);
    }

    /// <summary>
    /// Sets the required xp to the next level.
    /// </summary>
    private void SetRequiredXp()
    {
        RequiredExperiencePoints = Utility.GetRequiredXPNextLevel();
    }

    public void StopAll()
    {
        // Stops every coroutine and pending Invoke on this component, including the XP animations
        // and any rewards-platform star reports started here.
        StopAllCoroutines();
        CancelInvoke();
    }

    /// <summary>
    /// Gets the venue stars by venue id.
    /// </summary>
    /// <returns>The venue stars by venue identifier.</returns>
    /// <param name="venueId">Venue identifier.</param>
    public VenueStars GetVenueStarsByVenueId(string venueId)
    {
        return VenueStars.FirstOrDefault(x => x.VenueId == venueId);
    }

    /// <summary>
    /// Updates the player's experience and animates it on the reward screen
    /// </summary>
    /// <param name="rewardXp"></param>
    public void UpdatePlayerExperience(int rewardXp = 0) {
        // Blocks a second reward animation for the same game until the flag is reset.
        if (this.rewardedForThisSession)
            return;
        
        StartCoroutine(AnimateXp(rewardXp));
    }

    /// <summary>
    /// Animates the end-game XP slider from the current XP toward current + rewardXp over 1.5
    /// seconds. It then commits the new XP, syncs the home slider and text, and plays the badge
    /// animation on a level-up.
    /// </summary>
    public IEnumerator AnimateXp(int rewardXp = 0) {
        var animTime = 1.5f;
        var tempTime = 0f;
        var currentXp = this.ExperiencePoints;
        var currentLevel = this.PlayerLevel;
        var tempXp = (float)currentXp;
        Text expText = EndGameXpSlider.transform.Find("ExperienceText").GetComponent<Text>();
        //increment xp  over time
        while (tempTime <= animTime) {
            yield return new WaitForEndOfFrame();
            tempTime += Time.deltaTime;
            var perc = tempTime / animTime;

            // The interpolated XP is truncated to a whole number each frame, so the text never
            // shows fractions.
            tempXp = (int)(currentXp + (rewardXp * perc));

            // The slider shows progress toward the minimum XP of the next level. At 150 XP with a
            // next-level minimum of 200, the value is 75.
            float targetXp = Levels.GetMinXPForLevel(1 + Levels.GetLevelByXp(tempXp));
            EndGameXpSlider.value = 100 * (tempXp / targetXp);
            expText.text = string.Format("{0}/{1}", tempXp, targetXp);
        }

        // The XP is committed only after the animation finishes. Stopping the coroutine early
        // leaves the XP unchanged and the session not marked as rewarded.
        this.SetExperiencePoints(currentXp + rewardXp);

        var newTargetXp = Levels.GetMinXPForLevel(1 + Levels.GetLevelByXp(this.ExperiencePoints));
        EndGameXpSlider.value = 100 * (this.ExperiencePoints / (float)newTargetXp);
        HomeScreenXPSlider.value = EndGameXpSlider.value;
        MainMenuXPText.text = string.Format("{0}/{1}", this.ExperiencePoints, newTargetXp);
        expText.text = string.Format("{0}/{1}", this.ExperiencePoints, newTargetXp);


        // PlayerLevel was recalculated by SetExperiencePoints, so comparing it to the level
        // captured at the start detects a level-up.
        if (this.PlayerLevel > currentLevel) {

            Image badge = GameManager.Instance.BonusAdPanel.Find("OuterPanel/InnerPanel/Badge").GetComponent<Image>();

            //animate badge update
            badge.GetComponent<Animator>().Play("Scale");
        }

        this.rewardedForThisSession = true;

        GamesparksManager.Instance.UpdateProfile(false);

    }

    /// <summary>
    /// Ramps the home-screen XP slider from 0 to the player's stored progress over 1.5 seconds. It
    /// sets the text to its final value at once.
    /// </summary>
    public IEnumerator AnimateXpOnLoad() {

        var animTime = 1.5f;
        var tempTime = 0f;

        //increment xp  over time

        var newTargetXp = Levels.GetMinXPForLevel(1 + Levels.GetLevelByXp(this.ExperiencePoints));
        var endValue = 100 * (this.ExperiencePoints / (float)newTargetXp);

        MainMenuXPText.text = string.Format("{0}/{1}", this.ExperiencePoints, newTargetXp);

        while (tempTime <= animTime) {
            yield return new WaitForEndOfFrame();
            tempTime += Time.deltaTime;
            var perc = tempTime / animTime;

            HomeScreenXPSlider.value = perc * endValue;
        }

        // Forces the exact end value, since the last loop step can land slightly above or below
        // it.
        HomeScreenXPSlider.value = endValue;


    }

    public void ResetRewards()
    {
        this.rewardedForThisSession = false;
    }

    /// <summary>
    /// Adds the score.
    /// </summary>
    /// <param name="val">Value.</param>
    public void AddScore(int val)
    {
        this.Score += val;
    }

    /// <summary>
    /// Sets the level and updates the GS database
    /// </summary>
    private void SetLevel()
    {
        // The level is derived from XP every time, and PlayerPrefs keeps a local copy.
        PlayerLevel = Levels.GetLevelByXp(ExperiencePoints);
        PlayerPrefs.SetInt("PlayerLevel", PlayerLevel);
        this.UpdateBadgeSprites();

        // As with stars, the level tiers are cumulative and are re-sent on every level
        // recalculation. Level 7, for example, unlocks the level 1 and level 5 achievements.
        if (PlayerLevel >= 1 && PlayerLevel < 5){
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_1");
        }
        if(PlayerLevel >=5 && PlayerLevel <10){
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_1");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_5");
        }
        if (PlayerLevel >= 10 && PlayerLevel < 20) {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_1");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_5");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_10");
        }     
        if(PlayerLevel >=20){
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_1");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_5");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_10");
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LEVEL_20");
        }  


    }

    /// <summary>
    /// Saves the player level to GS.
    /// </summary>
    private void SaveLevelToGS()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("PlayerLevel", this.PlayerLevel);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    /// <summary>
    /// Restores a boost that is still running from its stored end time. A missing key leaves
    /// BoostEndingTime and the multiplier as they are.
    /// </summary>
    public void LoadBoostFromGS()
    {
        var key = "XPBoostEndTime";
        GSData data = GamesparksManager.Instance.GSProfile;
        Debug.Log("loadBoostfromGS");
        if (data.ContainsKey(key))
        {
            Debug.Log("contains key");
            DateTime tempDate = DateTime.Now.AddDays(-1);
            DateTime.TryParse(data.GetString(key), out tempDate);
            this.BoostEndingTime = tempDate;
            // The multiplier follows the stored end time immediately, and DecreaseBoostTime then
            // takes over the countdown display.
            if (DateTime.Now < tempDate)
            {
                SetBoost();
            }
            else
            {
                ResetBoost();
            }
        }
    }

    /// <summary>
    /// A missing key or unreadable JSON results in an empty star list. A key holding an empty
    /// string leaves the existing list in place. Every SetVenueStars path also saves the list back.
    /// </summary>
    void LoadVenueStarsFromGS()
    {
        string key = "VenueStars";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {

            string serialized = data.GetString(key);
            if (!string.IsNullOrEmpty(serialized))
            {
                try
                {
                    var venueStars = JsonMapper.ToObject<List<VenueStars>>(serialized);
                    SetVenueStars(venueStars);
                }
                catch (Exception e)
                {
                    Debug.Log(e.Message);
                    this.SetVenueStars(new List<VenueStars>());
                }

            }
        }
        else
        {
            this.SetVenueStars(new List<VenueStars>());
        }
    }

    public void SaveVenueStarsToGS()
    {
        string serialized = JsonMapper.ToJson(this.VenueStars);

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("VenueStars", serialized);
        GamesparksManager.Instance.UpdateJsonSet(data);

    }


    /// <summary>
    /// Reads the JSON session list saved by SaveSessionDetailsToGS. A missing key or an empty
    /// string leaves the list created in Awake.
    /// </summary>
    void LoadSessionDetailsFromGS()
    {
        string key = "SessionDetails";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {

            string serialized = data.GetString(key);
            if (!string.IsNullOrEmpty(serialized))
            {
                {

                    var sessionDetails = JsonMapper.ToObject<List<SessionDetails>>(serialized);
                    SetSessionDetails(sessionDetails);
                }

            }
        }
    }

    /// <summary>
    /// Loads the total star count from GS.
    /// </summary>
    public void LoadTotalStarsFromGS()
    {
        // Each of these counters defaults to 0 when the profile lacks the key.
        string key = "TotalStars";
        GSData data = GamesparksManager.Instance.GSProfile;


        if (data.ContainsKey(key))
        {
            this.TotalStars = (int)data.GetInt(key);
        }
        else
        {
            this.TotalStars = 0;
        }
        Debug.Log("TotalStars: " + this.TotalStars);
    }

    /// <summary>
    /// Loads the number of bonus questions answered from GS.
    /// </summary>
    public void BonusQuestionsAnsweredFromGS()
    {
        string key = "BonusQuestionsAnswered";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            this.BonusQuestionsAnswered = (int)data.GetInt(key);
        }
        else
        {
            this.BonusQuestionsAnswered = 0;
        }
        Debug.Log("BonusQuestionsAnswered: " + this.BonusQuestionsAnswered);
    }

    /// <summary>
    /// Loads the total games played from GS.
    /// </summary>
    public void LoadTotalGamesPlayedFromGS()
    {
        Debug.Log("LoadTotalGamesPlayedFromGS");
        string key = "TotalGamesPlayed";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            this.TotalGamesPlayed = (int)data.GetInt(key);
        }
        else
        {
            this.TotalGamesPlayed = 0;
        }
        Debug.Log("TotalGamesPlayed: " + this.TotalGamesPlayed);

    }

    private void LoadXPFromGS()
    {

        string key = "PlayerXP";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            // XP goes through SetExperiencePoints so that the level and badges are derived from it
            // on load.
            var xp = (int)data.GetInt(key);
            this.SetExperiencePoints(xp);
        }
    }


    /// <summary>
    /// Loads the login time from GS.
    /// </summary>
    public void LoadLoginTimeFromGS()
    {
        // The current login is stamped with local time before the previous one is read, so
        // CheckNumofLogins compares this session with the last stored one.
        DateTime timeNow = System.DateTime.Now;
        this.CurrentLoginTime = timeNow;
        string key = "LoginTime";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            try
            {
                this.PreviousLoginTime = System.DateTime.Parse(data.GetString(key));
            }
            catch (Exception)
            {
                // An unparseable stored time is treated as now. CheckNumofLogins then sees the
                // same day and leaves the streak unchanged.
                this.PreviousLoginTime = timeNow;
            }
            this.CheckNumofLogins();
        }
        else
        {
           // With no stored login time, this login is saved as the first reference point and the
           // streak stays as loaded.
           this.SaveLoginTimeToGS();
        }

    }

    /// <summary>
    /// Checks the leap year.
    /// </summary>
    /// <param name="year">Year.</param>
    private bool checkLeapYear(int year)
    {
        // This follows the Gregorian rule. A year divisible by 100 is a leap year only if it is
        // also divisible by 400. Any other year divisible by 4 is a leap year.
        if (year % 4 == 0 && year % 100 == 0)
        {
            if (year % 400 == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return year % 4 == 0;
        }
    }
   /// <summary>
   /// Returns the no of days in the Month
   /// </summary>
   /// <param name="month">Month.</param>
   /// <param name="isLeapYear">If set to <c>true</c>, February has 29 days.</param>
    private int ReturnDaysInMonths(int month, bool isLeapYear){
        // A month outside 1–12 matches no case and yields 0.
        int returnVal = 0;
        switch (month){
            case 1:
            case 3:
            case 5: 
            case 7:
            case 8:
            case 10:
            case 12: returnVal = 31;
                break;
            case 4:
            case 6: 
            case 9:
            case 11: returnVal = 30;
                break;
            case 2:  if(isLeapYear){
                        returnVal = 29;
                     }else{
                        returnVal = 28;
                     }
                break;
        }

        return returnVal;
    }
    /// <summary>
    /// Checks the no of logins based on the last login timing
    /// </summary>
    private void CheckNumofLogins()
    {
        // Maintains a consecutive-day login streak. The same calendar day returns early without
        // saving. The next calendar day adds 1, and any longer gap resets the streak to 0.
        if(this.CurrentLoginTime.Year == this.PreviousLoginTime.Year){
            if(this.CurrentLoginTime.Month == this.PreviousLoginTime.Month){
                if(this.CurrentLoginTime.Day == this.PreviousLoginTime.Day){
                    return;
                }else if(this.CurrentLoginTime.Day - 1 == this.PreviousLoginTime.Day){
                    LoginDays += 1;
                }else{ 
                    LoginDays = 0;
                }
            }else{
                // Crossing into a new month counts as consecutive only when today is the 1st and
                // the previous login was the last day of the prior month. For example, 28 February
                // in a non-leap year followed by 1 March adds 1.
                if (this.CurrentLoginTime.Month - 1 == this.PreviousLoginTime.Month){
                    if(this.CurrentLoginTime.Day == 1){
                       int noOfDaysMonth = this.ReturnDaysInMonths(this.PreviousLoginTime.Month, this.checkLeapYear(this.PreviousLoginTime.Year));
                       if(this.PreviousLoginTime.Day == noOfDaysMonth){
                          LoginDays += 1;
                       }else{
                          LoginDays = 0;
                       }
                    }else{
                        LoginDays = 0;
                    }
                }else{
                    LoginDays = 0;
                }
            }
        }else{
            // Crossing into a new year counts as consecutive only for 31 December followed by 1
            // January.
            if (this.CurrentLoginTime.Year - 1 == this.PreviousLoginTime.Year){
                if (this.CurrentLoginTime.Month == 1 && this.PreviousLoginTime.Month == 12)
                {
                    if (this.CurrentLoginTime.Day == 1 && this.PreviousLoginTime.Day == 31)
                    {
                        LoginDays += 1;
                    }
                    else
                    {
                        LoginDays = 0;
                    }
                }
                else{
                    LoginDays = 0;
                }
            }
            else{
                LoginDays = 0;
            }
        }
        // The achievement requires a streak value of at least 6.
        if (LoginDays > 5)
        {
            GooglePlayGamesManager.Instance.UnlockAchievement("ACHIEVEMENT_ID_LOGIN_DAYS");
        }
        Debug.Log("Prev: " + PreviousLoginTime);
        Debug.Log("Curr: " + CurrentLoginTime);

        // Both values are saved so the next login compares against this one.
        this.SaveLoginDaysToGS();
        this.SaveLoginTimeToGS();

    }


    /// <summary>
    /// Loads the login days from GS.
    /// </summary>
    public void LoadLoginDaysFromGS()
    {
        string key = "LoginDays";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            LoginDays = (int)data.GetInt(key);
        }else{
            // A new profile starts the streak at 0 and stores it at once.
            LoginDays = 0;
            this.SaveLoginDaysToGS();
        }
    }

    /// <summary>
    /// Loads the high score from GS
    /// </summary>
    private void LoadHighScoreFromGS()
    {
        string key = "PlayerHighScore";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            HighScore = (int)data.GetInt(key);
            // With the stored high score set, this compares it against the current Score and
            // writes back only if Score is higher.
            this.UpdateHighScore();
        }
    }

    public void LoadGamePassesFromGS()
    {
        string key = "PlayerPasses";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            var passes = (int)data.GetInt(key);
            SetGamePasses(passes);
        }
        
    }

    /// <summary>
    /// A negative count is stored in GamePasses but is not saved, displayed or used to change the
    /// session button.
    /// </summary>
    public void SetGamePasses(int passes = 3)
    {
        GamePasses = passes; 
        if (GamePasses < 0)
            return;

        PlayerPrefs.SetInt("PlayerPasses", passes);
        var passesAvailable = GamePasses > 0;
        PanelManager.Instance.ShowSessionButton(passesAvailable);
        // One pass reads "1 Pass Remaining", several read "N Passes Remaining", and 0 shows "Out
        // of Contest Passes".
        this.PassesText.text = passesAvailable ? String.Format("{0} {1} Remaining", GamePasses, GamePasses == 1 ? "Pass" : "Passes") : String.Format("Out of Contest Passes");       
        SaveGamePassesToGS(passes);
    }

    private static void SaveGamePassesToGS(int passes)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("PlayerPasses", passes);
        GamesparksManager.Instance.UpdateJsonSet(data);
    }

    public void UsePlayerPasses()
    {
        // Decrements the pass count, then saves and displays it through SetGamePasses. Starting
        // from 0, this gives -1, which SetGamePasses stores without saving.
        GamePasses = GamePasses - 1;
        SetGamePasses(GamePasses);
        GamesparksManager.Instance.UpdateProfile(false);
    }

    public void AddPlayerPass(int count){
        GamePasses = GamePasses + count;
       	SetGamePasses(GamePasses);
		GamesparksManager.Instance.UpdateProfile(false);
	}

    public void StartBoostTime()
    {
        // The end time is computed now, 30 minutes ahead, but the boost starts only in the success
        // callback after the profile update, not when the request is sent.
        var newBoostEndingTime = DateTime.Now.AddSeconds(xpBoostTimeInSeconds);
        Action success = () =>
        {
            this.BoostEndingTime = newBoostEndingTime;
            SetBoost();
            Debug.Log("Boost Activated");
            return;
        };

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("XPBoostEndTime", newBoostEndingTime);
        GamesparksManager.Instance.UpdateJsonSet(data, success);
    }

    /// <summary>
    /// Loads the level from GS
    /// </summary>
    private void LoadLevelFromGS()
    {
        // Sets the level directly from the profile, without deriving it from XP or updating badges
        // or achievements.
        string key = "PlayerLevel";
        GSData data = GamesparksManager.Instance.GSProfile;

        if (data.ContainsKey(key))
        {
            this.PlayerLevel = (int)data.GetInt(key);
        }
    }

    /// <summary>
    /// Resets the score for new game.
    /// </summary>
    public void ResetScoreForNewGame()
    {
        // Clears per-game values before a new game, including the reward guard, so the next game's
        // XP can be animated and committed.
        this.Score = 0;
        this.lastSessionStars = 0;
        this.rewardedForThisSession = false;
        this.lastSessionReward = 0;
    }

    /// <summary>
    /// Checks if the current score is higher than the existing
    /// high score; updates and saves if this is the case.
    /// </summary>
    public void UpdateHighScore()
    {
        // The high score is kept both in PlayerPrefs and in the GameSparks profile.
        if (Score > HighScore)
        {
            HighScore = Score;

            PlayerPrefs.SetInt("PlayerHighScore", HighScore);

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("PlayerHighScore", HighScore);
            GamesparksManager.Instance.UpdateJsonSet(data);
        }
    }

    /// <summary>
    /// Sets the value in memory only, without saving it or comparing it to the existing high score.
    /// </summary>
    public void SetHighScore(int highScore)
    {
        this.HighScore = highScore;
    }

    /// <summary>
    /// Updates the badge sprites based on player's level.
    /// </summary>
    private void UpdateBadgeSprites()
    {
        // The badge sprite comes from the current PlayerLevel. It is applied to the bonus-ad
        // panel's badge when that panel exists, and to GameManager's level image.
        var badgeSprite = Levels.GetLevelImage(this.PlayerLevel);

        if (GameManager.Instance != null && GameManager.Instance.BonusAdPanel != null)
        {
            var iBadge = GameManager.Instance.BonusAdPanel.Find("OuterPanel/InnerPanel/Badge").GetComponent<Image>();
            if (iBadge != null)
            {
                iBadge.sprite = badgeSprite;
            }
        }

        GameManager.Instance.LevelImage.sprite = badgeSprite;
    }
}
