/*
 * Serializable holders for a session, a venue and a venue with beacon ids and messages.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Session
{
    public Session()
    {

    }

    public float TimeRemain
    {
        get;
        set;
    }

    public string SessionId
    {
        get;set;
    }

    public int TriviaNight
    {
        get;set;
    }

    public bool IsTriviaNight
    {
        // True only when TriviaNight is exactly 1; 0, 2 or any other value reads as false.
        get { return TriviaNight == 1; }
    }

    public string VenueID
    {
        get;set;
    }

    public string ShortName
    {
        get;set;
    }
}
[System.Serializable]
public class Venue
{
    public Venue()
    {

    }

    public string Vid {
        get;set;
    }
    public string Vname
    {
        get; set;
    }

    public int MaxStars
    {
        get; set;
    }
}


[System.Serializable]
public class BeaconVenue
{
    public BeaconVenue()
    {

    }

    public string Vid
    {
        get; set;
    }
    public string Vname
    {
        get; set;
    }

    public int MaxStars
    {
        get; set;
    }

    public List<string> Beacons
    {
        get; set;
    }

    public string GreetingMessage
    {
        get; set;
    }
    public string PromoMessage
    {
        get; set;
    }
    public string ThanksMessage
    {
        get; set;
    }

    /// <summary>
    /// Turns each beacon id into "0x" plus its lowercase form, so that ContainsBeacon can match
    /// exact strings. Call it once after Beacons is filled; a null list is skipped.
    /// </summary>
    public void Init()
    {
        if (Beacons == null)
            return;

        for(int i=0; i < Beacons.Count; i++)
        {
            // Each call prefixes again: "AB12" becomes "0xab12", and a second call makes it
            // "0x0xab12".
            Beacons[i] = "0x"+ Beacons[i].ToLower();
        }
    }

    public bool ContainsBeacon(string instance)
    {
        if (Beacons == null)
            return false;

        // This is an exact, case-sensitive string match, so instance must already have the
        // "0x"-plus-lowercase form.
        return Beacons.Contains(instance);
    }
}
