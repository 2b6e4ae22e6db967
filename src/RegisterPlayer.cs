/*
 * Builds the player registration form. Awake collects bad-word source names and the field list.
 * Start binds each field to its pattern and fetches venues for the home-venue drop-down.
 * SubmitForm validates every field and the avatar, then passes EmailAlreadyExist and SendForm as
 * callbacks to the existing-email check, so the player data is sent only through SendForm. The
 * home venue is preselected from the active location venue when venues arrive or a beacon is found
 * or updated, unless one is already chosen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using Crosstales.BWF.Provider;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class RegisterPlayer : MonoBehaviour
{
	FieldScript Name,  Username, Email, Password;

	NewDropDown HomeVenue;
	public Text HomeVenueLabel;
	public RectTransform FieldPanel;
	public Text AvatarError;
	public RectTransform InputPanel, WaitPanel;

	List<string> VenueList;
	List<Venue> venueInfoList;

	public Button AvatarButton;

	List<BadWordProviderText> providers;
	List<string> sources;

	public static RegisterPlayer Instance { get; private set; }

	void Awake()
	{
		// Only the first instance becomes Instance; later ones still set up their own fields.
		if (Instance == null)
			Instance = this;
		
		// sources stays null when no BadWordProviderText exists in the scene.
		providers = FindObjectsOfType<BadWordProviderText>().ToList();
		providers.ForEach(x =>
			{
				if(sources == null)
					sources = new List<string>();
				sources.AddRange(x.Sources.Select(y => y.Name).ToList());
			});
		
		// Each name must match both a child of TextInputPanel and a case in InitializeFields,
		// which skips unknown names.
		fieldNames = new List<string>{"Name", "Username", "Email", "Password", "HomeVenue"};
	}

	public void Start()
	{
		InitializeFields();
		VenueList = new List<string>();
		venueInfoList = new List<Venue>();

		// fetch venues only one time for each game start.

		StartCoroutine(FetchVenues());
		// Beacon events can arrive at any time, and each one retries the venue preselection.
		BeaconManager.Instance.beaconFound += onBeaconFound;
		BeaconManager.Instance.beaconUpdated += onBeaconUpdated;
	}

	List<string> fieldNames;
	List<FieldScript> fieldScripts;
	List<NewDropDown> optionScripts;

	/// <summary>
	/// Patterns: Name needs 2 or more letters, apostrophes or hyphens; Username starts with a
	/// letter and is at least 4 characters long; Password is 6 to 20 characters; Email uses the
	/// same pattern as IsValidEmail.
	/// </summary>
	public void InitializeFields()
	{
		FieldPanel = (RectTransform)InputPanel.Find("TextInputPanel");
		fieldScripts = new List<FieldScript>();
		optionScripts = new List<NewDropDown>();

		foreach (var f in fieldNames)
		{
			switch (f)
			{
			case "Name":
				Name = FieldPanel.Find(f).GetComponent<FieldScript>();
				Name.Initialize(f, "^[a-zA-Z'-]{2,}$", InputField.ContentType.Standard);
				fieldScripts.Add(Name);
				break;
			case "Username":
				Username = FieldPanel.Find(f).GetComponent<FieldScript>();
				Username.Initialize(f, "^[a-zA-Z][0-9a-zA-Z'-.]{3,}$", InputField.ContentType.Alphanumeric);
				fieldScripts.Add(Username);
				break;
			case "Email":
				Email = FieldPanel.Find(f).GetComponent<FieldScript>();
				Email.Initialize(f, "^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$", InputField.ContentType.EmailAddress);
				fieldScripts.Add(Email);
				break;
			case "Password":
				Password = FieldPanel.Find(f).GetComponent<FieldScript>();
				Password.Initialize(f, "^[0-9a-zA-Z!-()_.@=&%\\$#,<>?':;|+*]{6,20}$", InputField.ContentType.Password);
				fieldScripts.Add(Password);
				break;
			case "HomeVenue":
				HomeVenue = FieldPanel.Find(f).GetComponent<NewDropDown>();
				HomeVenue.Initialize("Select Home Venue", "Home Venue");
				optionScripts.Add(HomeVenue);
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// The model is read before validation, and nothing is sent while the form is invalid.
	/// </summary>
	public void SubmitForm()
	{
		var inputs = new RegisterModel(Name.Value, Username.Value, Password.Value, Email.Value, HomeVenue.Value);

		if (IsFormValid())
		{
			StartCoroutine(RewardsPlatform.CheckExistingMail(inputs.Email, EmailAlreadyExist, () =>  SendForm(inputs)));
		}
	}

	/// <summary>
	/// Validate runs on every field before any result is read, so each field shows its own error.
	/// The avatar error text is set here but never cleared.
	/// </summary>
	public bool IsFormValid()
	{
		var validity = true;
		fieldScripts.ForEach(x => x.Validate());
		optionScripts.ForEach(x => x.Validate());
		if(!AvatarManager.Instance.IsAvatarValid())
		{
			AvatarError.text = "Avatar is required";
			validity = false;
		}
		return validity && fieldScripts.All(x => x.IsValid) && optionScripts.All(x => x.IsValid);
	}

	/// <summary>
	/// The input panel is hidden right after registration starts; failures bring it back through
	/// ShowError or OnExistingUsername.
	/// </summary>
	void SendForm(RegisterModel inputs)
	{
		GamesparksManager.StartLoading();

		Email.SetError(string.Empty);

		AvatarButton.interactable = false;

		SendPlayerInfo(inputs);

		InputPanel.gameObject.SetActive(false);
		GamesparksManager.StopLoading();
	}

	void EmailAlreadyExist()
	{
		Email.SetError("This email already exists");
	}

	public void OnExistingUsername()
	{
		Username.SetError("Username already taken");
		WaitPanel.gameObject.SetActive(false);
		InputPanel.gameObject.SetActive(true);
	}

	void SendPlayerInfo(RegisterModel model)
	{
		GamesparksManager.Instance.RegisterPlayerToGS(model);
	}

	bool IsFormValid(RegisterModel model)
	{
		return true;
	}

	void ClearErrors()
	{
	}

	bool IsValidEmail(string email)
	{
		var regex = "^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$";
		
		return Regex.IsMatch(email, regex);
	}

	/// <summary>
	/// After time seconds, restores the input panel and shows a connection error under Password.
	/// </summary>
	IEnumerator RegisterTimeout(float time)
	{
		yield return new WaitForSeconds(time);
		StopCoroutine("SendPlayerInfo");
		InputPanel.gameObject.SetActive(true);
		WaitPanel.gameObject.SetActive(false);
		Password.SetError("Error in connection!");
	}

	public void ShowError(string error)
	{
		InputPanel.gameObject.SetActive(true);
		WaitPanel.gameObject.SetActive(false);
		Password.SetError(error);
	}
	
	/// <summary>
	/// Posts the saved username. On a connection error or an empty response, the drop-down is not
	/// filled. Results are appended to venueInfoList, which GetVenueID searches.
	/// </summary>
	IEnumerator FetchVenues()
	{
		var form = new WWWForm();

		form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
		form.AddField("Json", "Json");

		var request = new WWW("http://venue.quizhost.example/venue.php", form);
		yield return request;
		if (string.IsNullOrEmpty (request.error)) {
			Debug.Log("Response: " + request.text);
			if (!string.IsNullOrEmpty (request.text)) {
				var result = JsonMapper.ToObject<List<Venue>>(request.text);
				venueInfoList.AddRange(result);
				// Line breaks are stripped from the names shown in the list; GetVenueID (and the
				// home venue it saves) and the beacon venue's preselection use the same form.
				var venues = venueInfoList.Select(x => x.Vname.Replace ("\r", string.Empty).Replace ("\n", string.Empty)).ToList();
				HomeVenue.Initialize(venues);
				updateInitialVenue();
			}
		} else {
			Debug.Log("Fetch Session: Error in connection");
		}
	}

	/// <summary>
	/// Matches names case-insensitively against the drop-down value and returns an empty string
	/// when nothing matches. The first match saves the home venue name only if none is saved yet.
	/// </summary>
	public string GetVenueID()
	{
		string venueId = string.Empty;

		for(int i = 0; i < venueInfoList.Count; i++)
		{
			var venue = venueInfoList[i];
			var venueName = venue.Vname.Replace ("\r", string.Empty).Replace ("\n", string.Empty);
			if(string.Compare(venueName, HomeVenue.Value, true) == 0)
			{
				venueId = venue.Vid;
				Debug.Log("GetVenueID result is : " + venueId);
				if(!PlayerPrefs.HasKey("PlayerHomeVenue"))
				{
					Debug.Log("Saving Venue preferrence : " + venueName);
					PlayerPrefs.SetString("PlayerHomeVenue", venueName);
				}
				break;
			}
		}

		return venueId;
	}

	public bool IsVenueValid()
	{
		return HomeVenue.IsValid;
	}

	/// <summary>
	/// Only the text fields are cleared; the home venue choice is kept.
	/// </summary>
	public void Reset()
	{
		Name.ClearValue();
		Username.ClearValue();
		Email.ClearValue();
		Password.ClearValue();
	}

	private void onBeaconFound(Beacon beacon)
	{
		updateInitialVenue();
	}

	private void onBeaconUpdated(Beacon beacon)
	{
		updateInitialVenue();
	}

	/// <summary>
	/// Fills only an empty choice, so a venue the player picked is never replaced by later beacon
	/// events.
	/// </summary>
	private void updateInitialVenue()
	{
		if (!string.IsNullOrEmpty(HomeVenue.Value))
			return;
		var venue = getCurrentVenueName();
		if(!string.IsNullOrEmpty(venue))
			HomeVenue.SelectValue(venue);
	}

	private string getCurrentVenueName()
	{
		// Returns null when there is no location manager or active venue, which leaves the
		// drop-down untouched.
		if (LocationManager.Instance == null || LocationManager.Instance.activeVenue == null)
			return null;
		
		return LocationManager.Instance.activeVenue.Vname.Replace ("\r", string.Empty).Replace ("\n", string.Empty);
	}
}
