/*
 * Serializable request and response shapes for a player's star counts. The request's venueId is
 * null unless one is passed.
 */
using System;

[Serializable]
public class StarsRequest
{
    public string playerId;
    public string venueId;

    public StarsRequest(string playerId, string venueId = null)
    {
        this.playerId = playerId;
        this.venueId = venueId;
    }
}

[Serializable]
public class StarResponse
{
    public string id;
    public string playerId;
    public string venueId;
    public int total;
    public int available;
    public int pending;
    public int redeemed;
}
