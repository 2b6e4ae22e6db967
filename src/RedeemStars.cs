/*
 * Serializable request and response holders for redeeming stars for a reward at a venue. The
 * three-argument constructor leaves serverId null. The response adds a posRewardId alongside the
 * request's four ids.
 */
using UnityEngine;
using System;

[Serializable]
public class RedeemStarsRequest
{
    public string playerId;
    public string venueId;
    public string rewardId;
    public string serverId;


    public RedeemStarsRequest(string playerId, string venueId, string rewardId, string serverId)
    {
        this.playerId = playerId;
        this.venueId = venueId;
        this.rewardId = rewardId;
        this.serverId = serverId;
    }

    public RedeemStarsRequest(string playerId, string venueId, string rewardId)
    {
        this.playerId = playerId;
        this.venueId = venueId;
        this.rewardId = rewardId;
    }

    public RedeemStarsRequest()
    {
    }
}

[Serializable]
public class RedeemStarsResponse
{
    public string playerId;
    public string venueId;
    public string rewardId;
    public string serverId;
    public string posRewardId;

    public RedeemStarsResponse()
    {
    }
}
