using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Singleton that plays the bonus-XP ad. A watched ad gives the ad XP bonus and, after a game,
/// opens the XP reward screen.
/// </summary>
public class UnityAdsManager : Singleton<UnityAdsManager>
{
    private bool afterGame;

    public void ShowAd(bool afterGame)
    {
        this.afterGame = afterGame;

        if (!Advertisement.IsReady())
        {
            Debug.Log("Ad not ready");
            ShowRewardScreen();
            return;
        }

        Advertisement.Show(new ShowOptions { resultCallback = HandleShowResult });
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was shown to its end");
                StatsManager.Instance.GiveAdvertisementXpBonus();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end");
                break;
            case ShowResult.Failed:
                Debug.LogWarning("The ad failed to be shown");
                break;
        }

        ShowRewardScreen();
    }

    /// <summary>
    /// After a game the XP reward screen follows the ad (or its absence), as it does when the
    /// player declines the ad.
    /// </summary>
    private void ShowRewardScreen()
    {
        if (afterGame)
        {
            StatsManager.Instance.ShowXPRewards();
        }
    }
}
