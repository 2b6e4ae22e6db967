/*
 * Scene component holding one venue's name, description, star count and id; unlike VenueStars, the
 * description is passed separately.
 */
using UnityEngine;
using UnityEngine.UI;

public class VenueStarsComponent : MonoBehaviour
{
    public VenueStarsComponent() { }

    public VenueStarsComponent(string venue, string description, int starcount, string venueId)
    {
        this.Venue = venue;
        this.Description = description;
        this.Count = starcount;
        this.VenueId = venueId;
    }

    public string Venue { get; set; }
    public int Count { get; set; }
    public string VenueId { get; set; }
    public string Description { get; set; }
}
