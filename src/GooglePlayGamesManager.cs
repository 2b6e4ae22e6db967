using System;
using UnityEngine;

/// <summary>
/// Singleton over the games service (Unity's Social API): unlocks achievements and opens the
/// achievements screen. The player is signed in on first use.
/// </summary>
public class GooglePlayGamesManager : Singleton<GooglePlayGamesManager>
{
    /// <summary>
    /// Reports the achievement as complete. When the player is not signed in yet, the sign-in runs
    /// first and the achievement is reported once it succeeds.
    /// </summary>
    public void UnlockAchievement(string id)
    {
        if (!Social.localUser.authenticated)
        {
            SignIn((success) => { if (success) ReportAchievement(id); });
            return;
        }

        ReportAchievement(id);
    }

    public void ShowAchievementUI()
    {
        if (!Social.localUser.authenticated)
        {
            SignIn((success) => { if (success) Social.ShowAchievementsUI(); });
            return;
        }

        Social.ShowAchievementsUI();
    }

    private void SignIn(Action<bool> done)
    {
        Social.localUser.Authenticate((success) =>
        {
            Debug.Log("Games service sign in: " + success);
            done(success);
        });
    }

    private void ReportAchievement(string id)
    {
        Social.ReportProgress(id, 100.0, (success) =>
        {
            Debug.Log(string.Format("Achievement {0} unlocked: {1}", id, success));
        });
    }
}
