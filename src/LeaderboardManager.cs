using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The current session's leaderboard, shown in the lobby and at venue game over. While shown it is
/// read again from GameSparks every few seconds and its rows rebuilt from the entries.
/// </summary>
public class LeaderboardManager : Singleton<LeaderboardManager>
{
    public RectTransform ItemsPanel;
    public RectTransform LeaderboardPanel;
    public RectTransform PlayerInfoPanel;

    /// <summary>
    /// Seconds between two reads of the leaderboard while it is shown.
    /// </summary>
    public float RefreshInterval = 5f;

    RectTransform panelPrefab;
    List<RectTransform> Items;
    List<LeaderboardEntry> entries;
    Coroutine refreshRoutine;

    public void Start()
    {
        Items = new List<RectTransform>();
        entries = new List<LeaderboardEntry>();
        // Same row as the global leaderboard: rank, name and score texts in an ItemData.
        panelPrefab = Resources.Load<RectTransform>("Prefabs/GlobalLBRow");
    }

    public void StartRefresh()
    {
        StopRefresh();
        refreshRoutine = StartCoroutine(Refresh());
    }

    public void StopRefresh()
    {
        if (refreshRoutine != null)
        {
            StopCoroutine(refreshRoutine);
            refreshRoutine = null;
        }
    }

    public void StopAll()
    {
        StopAllCoroutines();
        CancelInvoke();
        refreshRoutine = null;
    }

    IEnumerator Refresh()
    {
        while (true)
        {
            RequestLeaderboard();
            yield return new WaitForSeconds(RefreshInterval);
        }
    }

    void RequestLeaderboard()
    {
        var sessionId = SessionManager.SessionId;
        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        new LeaderboardDataRequest()
            .SetLeaderboardShortCode(string.Format("{0}.SID.{1}", GamesparksManager.SessionLeaderboard, sessionId))
            .SetEntryCount(50)
            .Send((response) =>
            {
                // An answer for a session that is no longer the current one is dropped.
                if (response.HasErrors || sessionId != SessionManager.SessionId)
                {
                    return;
                }

                entries = response.Data.Select(x => new LeaderboardEntry
                {
                    SID = x.GetStringValue("SID"),
                    SCORE = (x.GetNumberValue("SCORE") ?? 0).ToString(),
                    userName = x.UserName,
                    rank = x.Rank.ToString()
                }).ToList();
                CreateItems();
            });
    }

    void CreateItems()
    {
        // The rows of the last read are removed first so a refresh does not duplicate them.
        ClearLeaderboard();

        for (int i = 0; i < entries.Count; i++)
        {
            var item = Instantiate(panelPrefab);
            Items.Add(item);

            item.SetParent(ItemsPanel.transform, false);
        }

        Utility.ArrangeItemsOnPanel(LeaderboardPanel, ItemsPanel, Items, 6f, 1f, 0f, 0f);
        PopulateLeaderboard();
    }

    void PopulateLeaderboard()
    {
        for (int i = 0; i < Items.Count; i++)
        {
            var entry = entries[i];
            Items[i].GetComponent<ItemData>().SetValues(entry.rank, entry.userName, entry.SCORE);
        }

        // The player's own row, matched by username ignoring case; before the first post it shows
        // "-" with the score so far.
        var playerEntry = entries.FirstOrDefault(x => string.Compare(x.userName, ProfileManager.Instance.Username, true) == 0);
        var playerData = PlayerInfoPanel.GetComponent<ItemData>();
        if (playerEntry != null)
        {
            playerData.SetValues(playerEntry.rank, playerEntry.userName, playerEntry.SCORE);
        }
        else
        {
            playerData.SetValues("-", ProfileManager.Instance.Username, StatsManager.Instance.Score.ToString());
        }

        LeaderboardPanel.gameObject.SetActive(true);
        PlayerInfoPanel.gameObject.SetActive(true);
    }

    void ClearLeaderboard()
    {
        // Destroy takes effect at frame end, so childCount stays fixed during this loop.
        Items.Clear();
        for (int i = 0; i < ItemsPanel.childCount; i++)
        {
            Destroy(ItemsPanel.GetChild(i).gameObject);
        }
    }
}
