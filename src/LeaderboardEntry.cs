/*
 * Plain holder for one leaderboard entry, with score, user name and rank all kept as strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry
{
    public string SID;
    public string SCORE;
    public string userName;
    public string rank;
}
