/*
 * Builds the global leaderboard screen from rows of '*'-separated text. ShowLeaderboard opens the
 * panel and requests the board from GamesparksManager, and the rows arrive through
 * ClearLeaderboardData and AddLeaderboardData. CreateItems must run after the rows are in: it
 * creates one prefab row per entry, lays the rows out and fills them. The player's own entry is
 * found by username or first name and copied into a separate info panel.
 */
using GameSparks.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GlobalLeaderBoardManager : Singleton<GlobalLeaderBoardManager>
{
    // Use this for initialization
    public RectTransform ItemsPanel;
    public RectTransform LeaderboardPanel;
    public RectTransform PlayerInfoPanel;

    /// <summary>
    /// Row prefab loaded from Resources in Start; CreateItems clones it once per entry.
    /// </summary>
    RectTransform panelPrefab;
    /// <summary>
    /// Each string holds fields split at '*': index 0 is the rank, 1 the name, 2 the score, and 3
    /// is shown after "L" next to the name.
    /// </summary>
    List<string> leaderboardData;

    List<RectTransform> Items;

    public void Start()
    {
        Items = new List<RectTransform>();
        leaderboardData = new List<string>();
        panelPrefab = Resources.Load<RectTransform>("Prefabs/GlobalLBRow");
    }

    public void ShowLeaderboard()
    {
        PanelManager.Instance.ShowGlobalLB();
        GamesparksManager.Instance.GetGlobalLeaderboard("GLOBAL_LB");
    }

    int size;


    public void CreateItems()
    {
        // Old rows are cleared first, so repeated calls do not stack duplicates.
        ClearLeaderboard();

        for (int i = 0; i < leaderboardData.Count; i++)
        {
            var item = Instantiate(panelPrefab);
            Items.Add(item);

            item.SetParent(ItemsPanel.transform, false);
        }

        ItemHeight = Screen.height / 15;
        ItemsPanel.anchorMin = new Vector2(0, -size / 10.25f);
        Utility.ArrangeItemsOnPanel(LeaderboardPanel, ItemsPanel, Items, 6f, 1f, 0f, 0f);
        PopulateLeaderboard();
    }

    float ItemHeight;

    void PopulateLeaderboard()
    {
        var sep = new char[] { '*' };
        for (int i = 0; i < Items.Count; i++)
        {
            var item = leaderboardData[i];

            var listItem = Items[i];
            InitializePlayerData(sep, item, listItem);
        }


        // Compares the trimmed name field with the player's username or first name, ignoring case.
        // If nothing matches, playerItem is null and the fallback row is used.
        var playerItem = leaderboardData.FirstOrDefault(x => string.Compare(x.Split(sep)[1].Trim(), ProfileManager.Instance.Username, true) == 0 || string.Compare(x.Split(sep)[1].Trim(), ProfileManager.Instance.FirstName, true) == 0);
        InitializePlayerData(sep, playerItem, PlayerInfoPanel);

        LeaderboardPanel.gameObject.SetActive(true);
        PlayerInfoPanel.gameObject.SetActive(true);
    }

    private static void InitializePlayerData(char[] sep, string data, RectTransform listItem)
    {
        var itemData = listItem.GetComponent<ItemData>();
        if (!string.IsNullOrEmpty(data))
        {
            var items = data.Split(sep);
            // For example, "3*Player*120*7" becomes rank "3", name "Player (L7)" and score "120".
            itemData.SetValues(items[0], string.Format("{0} (L{1})", items[1], items[3]), items[2]);
        }
        else
        {
            // Shows the player unranked, with "-" in place of a rank, alongside their username and
            // stored high score.
            itemData.SetValues("-", ProfileManager.Instance.Username, StatsManager.Instance.HighScore.ToString());
        }
    }

    void ClearLeaderboard()
    {
        Items.Clear();
        // Destroy takes effect at the end of the frame, so childCount stays the same during the
        // loop and every child gets visited.
        for (int i = 0; i < ItemsPanel.childCount; i++)
        {
            Destroy(ItemsPanel.GetChild(i).gameObject);
        }
    }



    public void StopAll()
    {
        StopAllCoroutines();
        CancelInvoke();
    }

    public void ClearLeaderboardData()
    {
        leaderboardData.Clear();
    }

    internal void AddLeaderboardData(string listItem)
    {
        // The list is created here if rows arrive before Start has run.
        if (leaderboardData == null)
            leaderboardData = new List<string>();

        leaderboardData.Add(listItem);
    }
}
