/*
 * Loads venues from a web endpoint into VenuesResponse objects and answers lookups by id, by
 * current session and by the player's home venue. Start launches FetchVenues, which fills the
 * list, reconciles the stored home venue and starts InitializeVenueSprites. That coroutine fills
 * each sprite from a local cache or a download, then pushes the home venue's image into the shared
 * image slots. The home venue is kept in PlayerPrefs under PlayerHomeVenue and is matched against
 * venue names ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class VenueManager : Singleton<VenueManager>
{
    public InputField VenueDropdown;
    public Text VenueWaitText;
    List<string> venueList;
    List<VenuesResponse> venues;
    public RectTransform VenueSelectPanel;
    public RectTransform VenueWaitPanel;
    VenuesResponse registerationVenue;
    string ErrorText = "Error in connection!";
    string WaitText = "Please wait";
    string SelectVenueText = "Select a Venue";

    public void FindVenues()
    {
        VenueSelectPanel.gameObject.SetActive(false);
        VenueWaitPanel.gameObject.SetActive(true);
        VenueWaitText.text = WaitText;
        ShowVenues();
    }

    public void Start()
    {
        if (venues == null)
        {
            venues = new List<VenuesResponse>();
        }
        StartCoroutine(FetchVenues());
        VenueDropdown.gameObject.GetComponent<DropdownManager>().Initialize("Select Venue");
        
    }

    IEnumerator FetchVenues() {
        var form = new WWWForm();
        // The request carries the stored player username as a form field, so it is sent as a POST.
        form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
        form.AddField("Json","Json");
        var request = new WWW("http://venue.example/venue.php", form);
        yield return request;
        // Parsing happens only when the request finished with a non-empty body and no error;
        // otherwise the wait panel shows the connection error.
        if(!string.IsNullOrEmpty(request.text) && string.IsNullOrEmpty( request.error) && request.isDone)
        {
            var readVenues = JsonMapper.ToObject<List<Venue>>(request.text);
            venueList = new List<string>();
            readVenues.ForEach(x =>
                               {
                                   // Carriage returns and line feeds are removed from each name;
                                   // the cleaned name is what the dropdown lists and what home
                                   // venue comparisons use.
                                   var description = x.Vname.Replace("\r", string.Empty).Replace("\n", string.Empty);
                                   venueList.Add(description);
                                   venues.Add(new VenuesResponse(x.Vid, description, x.MaxStars));
                               });

            // The home venue is fixed before sprites load because SetVenueImages, run at the end
            // of sprite loading, looks the home venue up by name.
            ValidateHomeVenue();
            StartCoroutine(InitializeVenueSprites());
        }
        else
        {
            VenueWaitText.text = ErrorText;
            Debug.Log("Fetch Session: Error in connection..." + request.error);
        }
    }

    /// <summary>
    /// If the stored home venue matches no fetched venue (case-insensitive), the first venue
    /// becomes the home venue and is saved on the server; an empty list leaves the home venue as it
    /// is.
    /// </summary>
    void ValidateHomeVenue()
    {
        if(venues.Count > 0 && venues.All(x => string.Compare(x.description, PlayerPrefs.GetString("PlayerHomeVenue"), true) != 0))
        {
            PlayerPrefs.SetString("PlayerHomeVenue", venues.FirstOrDefault().description);
            var data = new Dictionary<string, object>();
            data.Add("PlayerHomeVenue", PlayerPrefs.GetString("PlayerHomeVenue"));
            GamesparksManager.Instance.UpdateJsonSet(data, null, null);
        }
    }

    void ShowVenues()
    {
        UpdateDropdown();
        VenueSelectPanel.gameObject.SetActive(true);
        VenueWaitPanel.gameObject.SetActive(false);
    }

    void UpdateDropdown()
    {
        VenueDropdown.text = SelectVenueText;
        var homeVenue = PlayerPrefs.GetString("PlayerHomeVenue").Trim();
        // The dropdown lists whatever venues are loaded at call time, so it is empty if
        // FetchVenues has not finished; the trimmed home venue is then preselected.
        VenueDropdown.gameObject.GetComponent<DropdownManager>().Initialize(venues.Select(x => x.description).ToList());
        VenueDropdown.gameObject.GetComponent<DropdownManager>().SelectValue(homeVenue);
    }

    void ClearAllVenues()
    {
    }

    public string GetRegistrationVenueId()
    {
        // Only meaningful after SetRegistrationVenue has stored a venue.
        return registerationVenue.venueId;
    }

    public void SetRegistrationVenue(string venueId)
    {
        var instance = ImageLoader.Instance;
        // Venue ids are compared exactly here, unlike the case-insensitive id match in
        // SetVenueImages.
        instance.RewardsRegVenueImage.sprite = venues.FirstOrDefault(x => x.venueId == venueId).sprite;
        registerationVenue = venues.FirstOrDefault(x => x.venueId == venueId);
    }

    public bool IsVenueValid()
    {
        return VenueDropdown.gameObject.GetComponent<DropdownManager>().IsValueValid();
    }

    public VenuesResponse GetCurrentVenue()
    {
        // Yields null when there is no current session, since the predicate then rejects every
        // venue.
        return venues.FirstOrDefault(x => SessionManager.CurrentSession != null && x.venueId == SessionManager.CurrentSession.VenueID);
    }

    public VenuesResponse GetHomeVenue()
    {
        return venues.FirstOrDefault(x => string.Compare(x.description, PlayerPrefs.GetString("PlayerHomeVenue"), true) == 0);
    }

    public IEnumerator InitializeVenueSprites()
    {
        foreach (var venue in venues)
        {
            // A cached PNG is tried first; if it is missing or fails to load, the image is
            // downloaded by venue id instead.
            if (FileManager.VenueImageExists(venue.venueId))
            {
                var texture = FileManager.LoadVenuePNG(venue.venueId);
                if (texture != null)
                {
                    venue.sprite = Sprite.Create(texture,
                                                 new Rect(0, 0, texture.width, texture.height),
                                                 new Vector2(0, 0));
                    continue;
                }
            }
            var url = string.Format("{0}{1}.png", "http://venue.example/images/venue/venue", venue.venueId);
            var www = new WWW(url);
            // Downloads run one at a time, each waiting for the previous one.
            yield return www;
            if (string.IsNullOrEmpty(www.error) && www.isDone)
            {
                // The sprite covers the whole texture with its pivot at the bottom-left corner,
                // and the bytes are cached for later loads; on failure the sprite stays unset.
                venue.sprite = Sprite.Create(www.texture,
                                             new Rect(0, 0, www.texture.width, www.texture.height),
                                             new Vector2(0, 0));
                var bytes = Utility.GetBytesFromTexture(www.texture);
                FileManager.SaveVenueImage(venue.venueId, bytes);
            }
            else
            {
                Debug.Log(www.error);
            }
        }
        SetVenueImages();
    }

    public void SetVenueImages(string venueId = null)
    {
        Sprite image;
        if (string.IsNullOrEmpty(venueId))
        {
            var homeVenue = PlayerPrefs.GetString("PlayerHomeVenue");
            // When the stored name matches no venue, the first venue's image is used, as in
            // ValidateHomeVenue.
            homeVenue = venues.All(x => string.Compare(x.description, homeVenue, true) != 0)
                            ? venues.FirstOrDefault().description : homeVenue;
            image =
                venues.FirstOrDefault(x => string.Compare(x.description, homeVenue, true) == 0)
                      .sprite;
        }
        else
        {
            image = venues.FirstOrDefault(x => string.Compare(x.venueId, venueId, true) == 0).sprite;
        }
        var instance = ImageLoader.Instance;
        instance.CategoryPanelVenueImage.sprite = image;
        instance.InGameBanner.sprite = image;
        instance.XPPanelVenueImage.sprite = image;
        instance.RewardsVenueImage.sprite = image;
        instance.LobbyVenueLogo.sprite = image;
        instance.RewardsRegVenueImage.sprite = image;
        // The same sprite goes to every venue image slot on ImageLoader before it is made visible.
        instance.SetVisible();
    }

    public List<VenuesResponse> GetAllVenues()
    {
        return venues;
    }

    public void StopAll(){
        // Stops the fetch and sprite coroutines; if sprite loading is cut short, the
        // SetVenueImages call at its end does not run.
        StopAllCoroutines();
        CancelInvoke();
    }

    public VenuesResponse GetVenueById(string venueId)
    {
        return venues.FirstOrDefault(x => x.venueId == venueId);
    }
}
