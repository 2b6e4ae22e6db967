/*
 * Serializable record of one session's venue id, date and game mode, set together by the value
 * constructor or one at a time.
 */
using System;

[Serializable]
public class SessionDetails
{
    public SessionDetails()
    {

    }

    public SessionDetails(string venueId, DateTime date, GameMode mode)
    {
        this.VenueId = venueId;
        this.Date = date;
        this.Mode = mode;
    }

    public DateTime Date { get; set; }
    public string VenueId { get; set; }
    public GameMode Mode { get; set; }
}
