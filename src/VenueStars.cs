/*
 * Serializable record of one venue's star counts, with Description initialized to the venue name.
 */
using UnityEngine;

[System.Serializable]
public class VenueStars
{
    public VenueStars() { }

    /// <summary>
    /// Sets only the available count; total, pending and redeemed stay 0.
    /// </summary>
    public VenueStars(string venue, int starcount, string venueId)
    {
        this.Venue = venue;
        this.Description = venue;
        this.AvailableStars = starcount;
        this.VenueId = venueId;
    }

    /// <summary>
    /// Copies all four counts and the venue id from a StarResponse.
    /// </summary>
    public VenueStars(string venue, StarResponse stars)
    {
        this.Venue = venue;
        this.Description = venue;
        this.VenueId = stars.venueId;
        this.TotalStars = stars.total;
        this.AvailableStars = stars.available;
        this.RedeemedStars = stars.redeemed;
        this.PendingStars = stars.pending;
    }

    public string Venue { get; set; }
    public string VenueId { get; set; }
    public string Description { get; set; }
    public int TotalStars { get; set; }
    public int AvailableStars { get; set; }
    public int PendingStars { get; set; }
    public int RedeemedStars { get; set; }
}
