/*
 * Payload for a player's star-count change at a venue. The value constructor picks the reason text
 * from the count: 1, 2 and 5 each have their own text. Any other count, including 0, 3 or
 * negatives, falls to the default text.
 */
using System;

[Serializable]
public class StarCountUpdate
{
    public string playerId;
    public string venueId;
    public int nbStars;
    public string reason;

    public StarCountUpdate()
    {
    }

    public StarCountUpdate(string playerId, string venueId, int starsCount)
    {
        this.playerId = playerId;
        this.venueId = venueId;
        nbStars = starsCount;
        switch (nbStars)
        {
            case 1:
                this.reason = "Won stars on Session play";
                break;

            case 2:
                this.reason = "Loyal customer star bonus on session play";
                break;

            case 5:
                this.reason = "On Rewards platform registeration";
                break;

            // Reached for every count other than 1, 2 and 5.
            default:
                this.reason = "Dummy call for no stars";
                break;
        }
    }
}
