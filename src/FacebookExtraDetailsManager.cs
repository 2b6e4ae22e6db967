/*
 * Drives an extra-details form with a username field and a home venue dropdown. Awake sets up both
 * fields and starts FetchVenues, which posts the stored username and fills the dropdown with venue
 * names from the JSON reply. If nothing is chosen yet, it preselects the venue that
 * LocationManager reports as active. IsValid and isVenueValid run validation and return the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Text;
using System.Linq;
using UnityEngine.UI;

public class FacebookExtraDetailsManager : Singleton<FacebookExtraDetailsManager>
{
    public FieldScript UserName;
    public NewDropDown HomeVenue;
    List<NewDropDown> optionScripts;

    List<String> VenueList = null;
    List<Venue> venueInfoList = null;

    // Use this for initialization
    void Awake()
    {
        // The pattern requires a letter followed by at least three more characters from the class;
        // for example "Ab12" matches, but "1abc" and "Abc" do not.
        UserName.Initialize("UserName", "^[a-zA-Z][0-9a-zA-Z'-.]{3,}$", InputField.ContentType.Alphanumeric);
        HomeVenue.Initialize("Select Home Venue", "Home Venue");
        VenueList = new List<string>();
        venueInfoList = new List<Venue>();

        StartCoroutine(FetchVenues());
    }

    public bool IsValid()
    {

        // Both Validate calls run before the &&, so each field updates its state even when the
        // first one fails.
        UserName.Validate();
        HomeVenue.Validate();

        return UserName.IsValid && HomeVenue.IsValid;
    }

    public bool isVenueValid()
    {
        HomeVenue.Validate();
        return HomeVenue.IsValid;
    }

    private IEnumerator FetchVenues()
    {
        WWWForm form = new WWWForm();
        form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
        form.AddField("Json", "Json");
        WWW request = new WWW("http://game-server.example/venue.php", form);
        yield return request;

        if (string.IsNullOrEmpty(request.error))
        {
            Debug.Log("Response: " + request.text);

            if (!string.IsNullOrEmpty(request.text))
            {
                var venues = JsonMapper.ToObject<List<Venue>>(request.text);
                venueInfoList.AddRange(venues);

                // Carriage returns and line feeds are stripped so the names match the form
                // produced by getCurrentVenueName.
                var venueNames = venueInfoList.Select(x => x.Vname.Replace("\r", string.Empty).Replace("\n", string.Empty)).ToList();
                HomeVenue.Initialize(venueNames);

                updateInitialVenue();
            }
        }
        else
        {
            print("Fetch Session: Error in connection");
        }

        request.Dispose();
    }


    private void updateInitialVenue()
    {
        // A value the player has already picked is left alone.
        if (!string.IsNullOrEmpty(HomeVenue.Value))
            return;

        var activeVenueName = getCurrentVenueName();
        if (!string.IsNullOrEmpty(activeVenueName))
            HomeVenue.SelectValue(activeVenueName);
    }

    private string getCurrentVenueName()
    {
        // Returns null when no LocationManager exists or it has no active venue, and the caller
        // then skips preselection.
        if (LocationManager.Instance == null || LocationManager.Instance.activeVenue == null)
        {
            return null;
        }
        return LocationManager.Instance.activeVenue.Vname.Replace("\r", string.Empty).Replace("\n", string.Empty);
    }
}
