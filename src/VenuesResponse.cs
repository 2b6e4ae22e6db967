/*
 * Plain venue entry with an id, description, optional sprite and daily star cap. The cap is set
 * only by the three-argument constructor and is otherwise 0.
 */
using UnityEngine;
using UnityEngine.Events;

public class VenuesResponse
{
    public string venueId;
    public string description;
    public Sprite sprite;
    public int MaxStarsPerDay;
    public VenuesResponse()
    {
    }

    public VenuesResponse(string id, string desc)
    {
        venueId = id;
        description = desc;
    }

    public VenuesResponse(string id, string desc, int maxStars)
    {
        venueId = id;
        description = desc;
        MaxStarsPerDay = maxStars;
    }
}
