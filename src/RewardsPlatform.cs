/*
 * Talks to a rewards web service through coroutines that send UTF-8 JSON over WWW and pass the
 * parsed results to other managers. Initialize restores the rewards profile and venue
 * registrations from the GameSparks profile. If no stored rewards player ID is found, it starts a
 * sign-in or sign-up instead. Every successful sign-in, sign-up or stored profile goes through
 * SetRPModel, which caches the identity in PlayerPrefs and starts the reward and star fetches.
 * GetStars, GetPotentialRewards and GetPlayerRewards read RewardsProfile.RPPlayerId, so SetRPModel
 * has to have run before they start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using System.Text;
using System;
using System.Linq;

/// <summary>
/// Reached through Instance. Every request runs as a coroutine on this component, so StopAll
/// cancels all of them at once.
/// </summary>
public class RewardsPlatform : Singleton<RewardsPlatform> {

	/// <summary>
	/// Set only by SetRPModel. It stays null until a stored profile loads or a sign-in or sign-up
	/// succeeds, and the star and reward fetches dereference it while building their query.
	/// </summary>
	public RewardsGSModel RewardsProfile { get; private set; }

	/// <summary>
	/// Comes from the VenuesRegisterInfo profile entry or is appended after RegisterForRewards
	/// succeeds. It stays null when neither has happened, and both registration checks below allow
	/// for that.
	/// </summary>
	public List<RegisterResponse> VenueRegisterations { get; private set; }


	/// <summary>
	/// Both loaders read GamesparksManager.Instance.GSProfile directly. The rewards load may start
	/// a sign-in or sign-up coroutine that finishes after the venue load has returned.
	/// </summary>
	public void Initialize() {
		LoadRewardsModelFromGS();
		LoadVenueRegInfoFromGS();
	}

	/// <summary>
	/// Builds the signup body from the ProfileManager email, username and first name. On success it
	/// converts the SignUpResponse into a RewardsGSModel, applies it through SetRPModel and updates
	/// the GameSparks profile. The loading indicator started here is stopped after either outcome.
	/// </summary>
	public IEnumerator SignUp() {
		Debug.Log("SIgnup rewards");
		GamesparksManager.StartLoading();
		// Create Json for request
		Debug.Log("signing for rewards with email ID with ID "+ProfileManager.Instance.Email);
		SignUpModel model = new SignUpModel(ProfileManager.Instance.Email,
			ProfileManager.Instance.Username,
			ProfileManager.Instance.FirstName);

		System.Text.Encoding encoding = new System.Text.UTF8Encoding ();
		string json = JsonMapper.ToJson(model);
		Dictionary<string, string> postHeader = new Dictionary<string, string> ();
		postHeader.Add ("Content-Type", "application/json");

		WWW request = new WWW ("https://rewards-api.example:443/api/v1/players/signup", encoding.GetBytes(json), postHeader);
		// Yielding the WWW resumes this coroutine once the request has finished.
		yield return request;

		Debug.Log(string.Format("signing up for rewards .... {0}", json));

		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			// Conver response to SignUpResponse object
			SignUpResponse response = JsonMapper.ToObject<SignUpResponse> (request.text);
			RewardsGSModel modelResponse = new RewardsGSModel (response);
			SetRPModel(modelResponse);
			// Save data on Gamesparks
			GamesparksManager.Instance.UpdateProfile(false);
		}
		else {
			Debug.Log(request.error);
			Debug.Log("error because of " + json);
		}

		GamesparksManager.StopLoading();

	}


	/// <summary>
	/// Posts the email with an app id as JSON. A successful response is handled exactly as in
	/// SignUp. An error containing 404 counts as an unknown player and starts SignUp. Any other
	/// error is only logged.
	/// </summary>
	public IEnumerator Signin() {
		Debug.Log("Rewards Signin");
		RewardsLoginModel model = new RewardsLoginModel (
			ProfileManager.Instance.Email, 
			"YOUR_REWARDS_APP_ID");

		WWWForm form = new WWWForm ();
		form.AddField ("email", model.email);
		form.AddField ("app_id", model.app_id);

		System.Text.Encoding encoding = new System.Text.UTF8Encoding ();
		string json = JsonMapper.ToJson(model);
		Dictionary<string, string> postHeader = new Dictionary<string, string> ();
		postHeader.Add ("Content-Type", "application/json");

		WWW request = new WWW ("https://rewards-api.example:443/api/v1/players/login", encoding.GetBytes(json), postHeader);
		yield return request;

		Debug.Log(string.Format("signing in rewards .... {0}", json));
		Debug.Log("response: " + request.text);
		if (request.isDone) {

			Debug.Log("request.error: " + request.error);

			if (string.IsNullOrEmpty (request.error)) {
				Debug.Log("already contains");
				SignUpResponse response = JsonMapper.ToObject<SignUpResponse>(request.text);
				Debug.Log ("displayname: " + response.displayName);
				Debug.Log ("email: " + response.email);
				RewardsGSModel modelResponse = new RewardsGSModel (response);
				SetRPModel(modelResponse);
				GamesparksManager.Instance.UpdateProfile(false);
			} else if (request.error.Contains ("404")) {
				Debug.Log("response: " + request.text);
				StartCoroutine(SignUp());
			}

		} else {
			Debug.Log(request.error);
		}

	}

	/// <summary>
	/// Waits two seconds of scaled game time, then starts Signin as a separate coroutine.
	/// </summary>
	public IEnumerator waitForSignin() {
			yield return new WaitForSeconds(2f);
		Debug.Log("waiting for siginng in");
		StartCoroutine (Signin ());
	}

	/// <summary>
	/// Posts the star update as JSON. On success it refreshes the totals for all venues through
	/// GetStars with no venue filter; on failure it only logs.
	/// </summary>
	public IEnumerator EarnStars(StarCountUpdate model) {
		WWWForm form = new WWWForm ();

		System.Text.Encoding encoding = new System.Text.UTF8Encoding ();
		string json = JsonMapper.ToJson(model);
		Dictionary<string, string> postHeader = new Dictionary<string, string> ();
		postHeader.Add ("Content-Type", "application/json");

		WWW request = new WWW ("https://rewards-api.example:443/api/v1/stars/earn", encoding.GetBytes(json), postHeader);
		yield return request;

		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			StartCoroutine (GetStars ());
		} else {
			Debug.Log(request.error);
		}
	}


	/// <summary>
	/// On success it unlocks an achievement and shows the returned posRewardId in the reward label
	/// panel. An error mentioning 500 is logged as the redeem limit being exceeded. The loading
	/// indicator is stopped after whichever branch runs.
	/// </summary>
	public IEnumerator RedeemStars(RedeemStarsRequest model) {
		GamesparksManager.StartLoading();
		System.Text.Encoding encoding = new System.Text.UTF8Encoding ();
		string json = JsonMapper.ToJson(model);
		Dictionary<string, string> postHeader = new Dictionary<string, string> ();
		postHeader.Add ("Content-Type", "application/json");

		WWW request = new WWW ("https://rewards-api.example:443/api/v1/stars/redeem", encoding.GetBytes(json), postHeader);
		yield return request;

		Debug.Log ("RedeemStars Response: " + request.text);
		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			GooglePlayGamesManager.Instance.UnlockAchievement("YOUR_REDEEM_ACHIEVEMENT_ID");
			RedeemStarsResponse response = JsonMapper.ToObject<RedeemStarsResponse> (request.text);
			// CloseRedeemPanel reads this label later. A non-empty id makes it refresh stars
			// instead of hiding the panel.
			PanelManager.Instance.ShowRewardLabelPanel(response.posRewardId.ToString());
		} else if (request.error.Contains("500")) {
			Debug.Log("Redeem Limit Exceeded");
		}else {
			Debug.Log("error: "+request.error);
		}

		GamesparksManager.StopLoading();
	}

	/// <summary>
	/// Queries star totals for the current player, optionally narrowed to one venue. It maps the
	/// totals to venue names through GetVenueStarsFromRPUpdate and hands the result to
	/// StatsManager.SetVenueStars.
	/// </summary>
	public IEnumerator GetStars(string venueId = null) {
		List <StarResponse> stars = new List<StarResponse>();
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("playerId", RewardsProfile.RPPlayerId);
		if (!string.IsNullOrEmpty(venueId)) {
			param.Add("venueId", venueId);
		}

		// Utility.GetQueryString turns param into the query suffix. With no venueId, only playerId
		// is sent.
		WWW request = new WWW ("https://rewards-api.example:443/api/v1/stars" + Utility.GetQueryString(param));
		yield return request;


		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			stars = JsonMapper.ToObject<List<StarResponse>> (request.text);
			List<VenueStars> venueStars = GetVenueStarsFromRPUpdate(stars);
			StatsManager.Instance.SetVenueStars(venueStars);
		} else {
			Debug.Log(request.error);
		}
	}

	/// <summary>
	/// Writes the raw response body straight into the given Text. venueId is placed both in the
	/// path and in the query string. On failure the Text keeps its earlier content.
	/// </summary>
	public IEnumerator GetTOS(string venueId, Text content) {
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("venueId", venueId);
		WWW request = new WWW (string.Format("https://rewards-api.example:443/api/v1/venues/{0}/rpTOS", venueId) + Utility.GetQueryString(param));
		yield return request;

		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			content.text = request.text;
		} else {
			Debug.Log(request.error);
		}
	}


	/// <summary>
	/// Pressing the A key starts a potential-rewards fetch with no venue filter.
	/// </summary>
	public void Update() {
		if (Input.GetKeyDown (KeyCode.A)) {
			StartCoroutine (GetPotentialRewards ());
		}	
	}

	/// <summary>
	/// Fetches rewards the player could earn and cleans their placeholder fields. The list is
	/// passed to RewardsManager.AddPotentialRewards after any successful request, even when it is
	/// empty.
	/// </summary>
	public IEnumerator GetPotentialRewards(string venueId = null) {

		string URL = "https://rewards-api.example:443/api/v1/rewards/potential";

		GamesparksManager.StartLoading();

		List<PlayerReward> rewards = new List<PlayerReward>();

		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("playerId", RewardsProfile.RPPlayerId);
		if (!string.IsNullOrEmpty(venueId)) {
			param.Add("venueId", venueId);
		}

		WWW request = new WWW (URL + Utility.GetQueryString(param));
		yield return request;


		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			rewards = JsonMapper.ToObject<List<PlayerReward>> (request.text);
			//Add potential rewards
			if (rewards != null && rewards.Count > 0) {
				rewards.ForEach(x => {
					// string.Compare with ignoreCase true returns 0 for "N/A" or "n/a", so either
					// becomes empty. Any other value, including null, is kept as is.
					x.serverId = (string.Compare("N/A", x.serverId, true) == 0) ? string.Empty : x.serverId;
					x.posRewardId = (string.Compare("N/A", x.posRewardId, true) == 0) ? string.Empty : x.posRewardId;
					x.redeemCode = (string.Compare("N/A", x.redeemCode, true) == 0) ? string.Empty : x.redeemCode;
					x.id = (string.Compare("N/A", x.id, true) == 0) ? string.Empty : x.id;
					// Potential rewards are stamped with the current player id here. The lists
					// fetched by GetPlayerRewards are not stamped.
					x.playerId = RewardsProfile.RPPlayerId;
				});
			}
			RewardsManager.Instance.AddPotentialRewards(rewards);
		} else {
			Debug.Log(request.error);
		}

		GamesparksManager.StopLoading();
	}


	//Register for rewards
	public IEnumerator RegisterForRewards(RewardsRegisterRequest model, string venueId) {
			// Posts the registration to the venue's registerForProgram path. Success needs no
			// error and a body that does not contain the text "message"; any body containing it is
			// handled as a failure and shows the internet error. On success the response is
			// stored, pushed to ProfileManager, and GameSparks updates the profile and restarts.
			GamesparksManager.StartLoading();
		System.Text.Encoding encoding = new System.Text.UTF8Encoding ();
		string json = JsonMapper.ToJson(model);
		Dictionary<string, string> postHeader = new Dictionary<string, string> ();
		postHeader.Add ("Content-Type", "application/json");

		WWW request = new WWW (
			string.Format("https://rewards-api.example:443/api/v1/venues/{0}/registerForProgram", venueId), 
			encoding.GetBytes(json), 
			postHeader);
		yield return request;


		if (string.IsNullOrEmpty (request.error) && request.isDone && !request.text.Contains("message")) {
			GooglePlayGamesManager.Instance.UnlockAchievement("YOUR_REGISTER_ACHIEVEMENT_ID");
			RegisterResponse response = JsonMapper.ToObject<RegisterResponse> (request.text);
			// Set locally so that IsRewardRegComplete(venueId) and IsRegisteredSomewhere count
			// this venue from now on.
			response.IsRewardRegComplete = true;
			AddRegistrationInfo(response);
			ProfileManager.Instance.UpdateProfile(response);
			GamesparksManager.Instance.UpdateProfileAndRestart();
		} else {
			GameManager.Instance.ShowInternetError();
			Debug.Log(string.Format("Error : {0}, Message : {1}",
				string.IsNullOrEmpty(request.error) ? "None" : request.error, 
				string.IsNullOrEmpty(request.text) ? "None" : request.text));
		}

		GamesparksManager.StopLoading();
	}


	/// <summary>
	/// Fetches one reward list from the URL chosen by type. It clears "N/A" fields the same way
	/// GetPotentialRewards does and adds the rewards to RewardsManager. Each step shows and stops
	/// the loading indicator on its own.
	/// </summary>
	public IEnumerator GetPlayerRewards(RewardType type, string venueId = null) {
		GamesparksManager.StartLoading();
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("playerId", RewardsProfile.RPPlayerId);
		if (!string.IsNullOrEmpty(venueId)) {
			param.Add("venueId", venueId);
		}

		string url = GetPlayerRewardsUrl(type) + Utility.GetQueryString(param);

		WWW request = new WWW (url);
		yield return request;


		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			List<PlayerReward> rewards = JsonMapper.ToObject<List<PlayerReward>> (request.text);

			if (rewards != null && rewards.Count > 0) {
				rewards.ForEach(x => {
					x.serverId = (string.Compare("N/A", x.serverId, true) == 0) ? string.Empty : x.serverId;
					x.posRewardId = (string.Compare("N/A", x.posRewardId, true) == 0) ? string.Empty : x.posRewardId;
					x.redeemCode = (string.Compare("N/A", x.redeemCode, true) == 0) ? string.Empty : x.redeemCode;
					x.id = (string.Compare("N/A", x.id, true) == 0) ? string.Empty : x.id;
				});
			}

			//Add to rewards manager
			RewardsManager.Instance.AddPlayerRewards(rewards);

			// Each successful step starts the next one: all, then sent, pending, redeemed, and
			// finally potential rewards. A failed request ends the chain at that step. The last
			// step starts GetPotentialRewards without a venue filter.
			switch (type) {
			case RewardType.all:
				StartCoroutine(GetPlayerRewards(RewardType.sent, venueId));
				break;
			case RewardType.sent:
				StartCoroutine(GetPlayerRewards(RewardType.pending, venueId));
				break;
			case RewardType.pending:
				StartCoroutine(GetPlayerRewards(RewardType.redeemed, venueId));
				break;
			case RewardType.redeemed:
				StartCoroutine(GetPotentialRewards());
				break;
			}
			
		} else {
			Debug.Log(request.error);
		}
		GamesparksManager.StopLoading();
	}

	/// <summary>
	/// Downloads and parses the venue list; a failure is logged.
	/// </summary>
	public IEnumerator GetVenues() {
		List<VenuesResponse> venues = new List<VenuesResponse>();
		WWW request = new WWW ("https://rewards-api.example:443/api/v1/venues");
		yield return request;


		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			 venues = JsonMapper.ToObject<List<VenuesResponse>> (request.text);
		} else {
			Debug.Log(request.error);
		}
	}
		
	/// <summary>
	/// Static, so the caller runs it with its own StartCoroutine. It asks the service whether the
	/// email is registered and invokes the matching callback. Either callback may be null, and on a
	/// request error neither runs. An empty email sends no email parameter at all.
	/// </summary>
	public static IEnumerator CheckExistingMail(string email, Action callBackExists = null, Action callBackNotExist = null) {
		Dictionary<string, string> param = new Dictionary<string, string>();
		if (!string.IsNullOrEmpty(email)) {
			param.Add("email", email);
		}
		string url = "https://rewards-api.example:443/api/v1/players/exists" + Utility.GetQueryString(param);

		WWW request = new WWW (url);
		yield return request;

		if (string.IsNullOrEmpty (request.error) && request.isDone) {
			MailStatus status = JsonMapper.ToObject<MailStatus>(request.text);

			if (status.exists) {
				if (callBackExists != null) {
					callBackExists();
				}
			} else {
				if (callBackNotExist != null) {
					callBackNotExist();
				}
			}

		} else {
			Debug.Log(request.error);
		}
	}

	/// <summary>
	/// Maps each of the four RewardType values to its playerRewards path. Any other value yields an
	/// empty string.
	/// </summary>
	private string GetPlayerRewardsUrl(RewardType type) {
		switch (type) {
		case RewardType.all:
			return "https://rewards-api.example:443/api/v1/playerRewards/all";
		case RewardType.pending:
			return "https://rewards-api.example:443/api/v1/playerRewards/pending";
		case RewardType.sent:
			return "https://rewards-api.example:443/api/v1/playerRewards/sent";
		case RewardType.redeemed:
			return "https://rewards-api.example:443/api/v1/playerRewards/redeemed";
		}

		return string.Empty;
	}

	/// <summary>
	/// Stops every coroutine started on this component, including a running reward chain, and
	/// cancels pending Invoke calls.
	/// </summary>
	public void StopAll() {
		StopAllCoroutines();
		CancelInvoke();
	}

	/// <summary>
	/// Keeps only star entries whose venueId matches a venue known to VenueManager, and pairs each
	/// with that venue's description. For example, stars for venues A and B with only A known
	/// produce one VenueStars. Null or empty input, or a null venue list, yields an empty list.
	/// </summary>
	private List<VenueStars> GetVenueStarsFromRPUpdate(List<StarResponse> stars) {
		List<VenueStars> venueStars = new List<VenueStars>();

		if (stars == null || stars.Count <= 0) {
			return venueStars;
		}

		List<VenuesResponse> venues = VenueManager.Instance.GetAllVenues();

		stars.ForEach(x => {
			if (venues != null && venues.Any(y => y.venueId == x.venueId)) {
				VenuesResponse venue = venues.FirstOrDefault(y => y.venueId == x.venueId);
				VenueStars venueStar = new VenueStars(venue.description, x);
				venueStars.Add(venueStar);
			}
		});


		return venueStars;
	}

	/// <summary>
	/// True only when some stored registration for this venue is marked complete. It is false while
	/// no registrations are loaded.
	/// </summary>
	public bool IsRewardRegComplete(string venueId) {
		return VenueRegisterations != null && VenueRegisterations.Any(x => x.venueId == venueId && x.IsRewardRegComplete);
	}

	/// <summary>
	/// True when at least one venue registration is marked complete.
	/// </summary>
	public bool IsRegisteredSomewhere() {
		return VenueRegisterations != null && VenueRegisterations.Count(x => x.IsRewardRegComplete) > 0;
	}

	#region REWARD_MODEL
	/// <summary>
	/// Reads the reward id that RedeemStars wrote into the panel label. An empty id hides the
	/// panel; otherwise the panel stays open and star totals are refreshed.
	/// </summary>
	public void CloseRedeemPanel() {
		string rewardId = PanelManager.Instance.RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/RewardLabel/RewardIdLabel").GetComponent<Text>().text;
		if (string.IsNullOrEmpty(rewardId)) {
			PanelManager.Instance.RedeemRewardPanel.gameObject.SetActive(false);
		} else {
			StartCoroutine(GetStars());
		}
	}

	/// <summary>
	/// Stores the model and writes its id, name and email to PlayerPrefs. It then starts the full
	/// player-rewards chain from RewardType.all and a star fetch for all venues, and the two run
	/// concurrently.
	/// </summary>
	public void SetRPModel(RewardsGSModel model) {
		RewardsProfile = model;
		RewardsGSModel profile = new RewardsGSModel(RewardsProfile);

		Debug.Log("RPPlayerId: " + RewardsProfile.RPPlayerId);

		PlayerPrefs.SetString("RPPlayerId",RewardsProfile.RPPlayerId);
		PlayerPrefs.SetString("RPPlayerName",RewardsProfile.RPPlayerName);
		PlayerPrefs.SetString("RPPlayerEmail",RewardsProfile.RPPlayerEmail);
		StartCoroutine(GetPlayerRewards(RewardType.all));
		StartCoroutine(GetStars());
	}

	/// <summary>
	/// Serializes RewardsProfile to JSON under the RPModel key, the same key LoadRewardsModelFromGS
	/// reads.
	/// </summary>
	private void SaveRewardsModelToGS() {
		string profile = JsonMapper.ToJson(RewardsProfile);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("RPModel", profile);

		GamesparksManager.Instance.UpdateJsonSet(data);
	}

	/// <summary>
	/// Sends the player to Signin when the saved Password preference equals "FB", and to SignUp
	/// otherwise. This happens when the RPModel entry is missing or empty, or when it parses
	/// without an RPPlayerId. A valid stored model goes straight to SetRPModel.
	/// </summary>
	private void LoadRewardsModelFromGS() {
		GameSparks.Core.GSData data = GamesparksManager.Instance.GSProfile;
		string profile = "RPModel";

		if (!data.ContainsKey(profile) || string.IsNullOrEmpty(data.GetString(profile))) {
			//Sign In - register
			if (PlayerPrefs.GetString("Password").Equals("FB")) {
				StartCoroutine(Signin());
			} else {
				StartCoroutine(SignUp());
			}

			return;
		}

		RewardsGSModel rpModel = JsonMapper.ToObject<RewardsGSModel>(data.GetString(profile));
		if (rpModel == null || string.IsNullOrEmpty(rpModel.RPPlayerId)) {
			//Sign In - register
			if (PlayerPrefs.GetString("Password").Equals("FB")) {
				StartCoroutine(Signin());
			} else {
				StartCoroutine(SignUp());
			}
			return;
		}

		SetRPModel(rpModel);
	}

	/// <summary>
	/// Leaves VenueRegisterations untouched when the VenuesRegisterInfo entry is missing or empty.
	/// </summary>
	private void LoadVenueRegInfoFromGS() {
		GameSparks.Core.GSData data = GamesparksManager.Instance.GSProfile;
		string profile = "VenuesRegisterInfo";

		if (!data.ContainsKey(profile) || string.IsNullOrEmpty(data.GetString(profile))) {
			return;
		}

		List<RegisterResponse> venueRegInfo = JsonMapper.ToObject<List<RegisterResponse>>(data.GetString(profile));
		SetVenueRegisterationDetails(venueRegInfo);

	}

	/// <summary>
	/// Creates the list on first use. Repeat entries for the same venue are kept, and the Any-based
	/// checks still work with them.
	/// </summary>
	public void AddRegistrationInfo(RegisterResponse info) {
		if (VenueRegisterations == null) {
			VenueRegisterations = new List<RegisterResponse>();
		}
		VenueRegisterations.Add(info);
		SetVenueRegisterationDetails(VenueRegisterations);
	}

	public void SetVenueRegisterationDetails(List<RegisterResponse> venueRegDetails) {
		VenueRegisterations = venueRegDetails;
	}
	
	/// <summary>
	/// Writes the registrations as JSON under VenuesRegisterInfo, the key LoadVenueRegInfoFromGS
	/// reads.
	/// </summary>
	private void SaveRegistrationToGS() {
		string profile = JsonMapper.ToJson(VenueRegisterations);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("VenuesRegisterInfo", profile);

		GamesparksManager.Instance.UpdateJsonSet(data);
	}
	#endregion

}
