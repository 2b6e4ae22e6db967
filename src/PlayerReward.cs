/*
 * Serializable data holder for one player reward record, with string ids and texts, a
 * stars-required count, a redeem limit and two times held as long numbers.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[Serializable]
public class PlayerReward
{
    public PlayerReward()
    {
    }

    public string id;
    public string playerId;
    public string playerName;
    public string status;
    public string rewardId;
    public int starsRequired;
    public string description;
    public string imageUrl;
    public string venueId;
    public string redeemCode;
    public long creationTime;
    public string serverId;
    public string posRewardId;
    public long redeemTime;
    public int redeemLimit;
}
