/*
 * Keeps the player's profile in memory, mirrors it into PlayerPrefs and several UI screens, and
 * syncs it with the GameSparks player profile. Public Set methods update a property and its
 * PlayerPrefs key, the Save...ToGS helpers send a one-key dictionary through
 * GamesparksManager.UpdateJsonSet, and the Load...FromGS methods read GamesparksManager.GSProfile
 * and pass any key found back through the setters. Start restores the avatar and names from
 * PlayerPrefs. Initialize runs after login: on a first login it pushes the local names, then it
 * overwrites values from the server profile. A stored password of "FB" swaps the bundled avatar
 * index for a Facebook image file that is also uploaded.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shared through the Singleton base, so other code reaches it as ProfileManager.Instance, as
/// SetFirstName itself does.
/// </summary>
public class ProfileManager : Singleton<ProfileManager>
{
	public string GamesparksId { get; private set; }

	public string Username { get; private set; }

	public string FirstName { get; private set; }

	public string LastName { get; private set; }

	public string Gender { get; private set; }

	public string Email { get; private set; }

	public string TempRewardsRegisterID { get; private set; }

	public int AvatarIndex { get; private set; }

	public int Age { get; private set; }

	public string BirthDateMonth { get; private set; }

	public string MobileNumber { get; private set; }

	public string HomeVenue { get; private set; }

	/// <summary>
	/// Set only by LoadRegisterDateFromGS, so it keeps its default value until the server profile
	/// has the timestamp key.
	/// </summary>
	public System.DateTime RegistrationTimeStamp { get; private set; }

	/// <summary>
	/// Image and text targets that show the profile on different screens; LoadImage,
	/// SetFacebookImage and SetUserName write to them without null checks.
	/// </summary>
	public Image ProfileImage;
	public Text UsernameText;

	public Image MenuProfileImage;
	public Text MenuUsername;
	public Text MenuName;

	public Image LBProfileImage;
	public Text LBUsername;

	public Image WProfileImage;
	public Text WUsername;

	public Image RewardsImage;
	public Text RewardsUsername;

	public Text TestEmail;


	/// <summary>
	/// Resources path prefix; the avatar index is appended to it.
	/// </summary>
	private string fileName = "Avatars/Avatar";

	/// <summary>
	/// Start this instance
	/// </summary>
	public void Start()
	{
		// For non-FB players the avatar index comes from PlayerPrefs before LoadImage draws it.
		// SetNames then refreshes the texts and, through SetUserName, sends username and avatar to
		// GameSparks.
		if (PlayerPrefs.GetString("Password") != "FB")
		{
			GetAvatarFromPrefs();
		}

		LoadImage();
		SetNames();

	}

	/// <summary>
	/// Initialize this instance
	/// </summary>
	public void Initialize()
	{
		Debug.Log("Initialize profile");

		// On a first login the PlayerPrefs values are copied into the properties and sent to
		// GameSparks before SetPrivateData and before any server values are read.
		if (GamesparksManager.Instance.IsFirstLogin)
		{
			SetNames();

			GamesparksManager.Instance.SetPrivateData();
		}

        // For FB players SaveAvatarToGS stores the auth token string under PlayerAvatar, while
        // LoadAvatarFromGS reads that key as an int, so this load is skipped.
        if (!string.Equals(PlayerPrefs.GetString("Password"), "FB"))
        {
            LoadAvatarFromGS();
        }

		// Each loader leaves its value unchanged when the key is absent. LoadUserNameFromGS also
		// writes the username and avatar back to GameSparks, using the AvatarIndex already loaded
		// above.
		LoadAgeFromGS();
		LoadGenderFromGS();
		LoadFirstNameFromGS();
		LoadLastNameFromGS();
		LoadUserNameFromGS();
		LoadDOBFromGS();
        Debug.Log("LoadDOBFROMGS();");
		LoadEmailFromGS();
		LoadMobileNumberFromGS();
		LoadGameSparksId();
		LoadHomeVenueFromGS();
		LoadRegisterDateFromGS();
		// Both registers restore their own state from PlayerPrefs once the profile fields are set.
		RewardRegister.Instance.InitializeFromPrefs();
		UserInfoChangeRegister.Instance.InitializeFromPrefs();
	}

	/// <summary>
	/// Clears only the in-memory strings and Age. PlayerPrefs, UI texts, AvatarIndex, HomeVenue,
	/// TempRewardsRegisterID and RegistrationTimeStamp keep their values.
	/// </summary>
	public void ResetOnLogin()
	{
		GamesparksId = string.Empty;
		Username = string.Empty;
		FirstName = string.Empty;
		LastName = string.Empty;
		Gender = string.Empty;
		Email = string.Empty;
		BirthDateMonth = string.Empty;
		MobileNumber = string.Empty;

		Age = 0;
	}

	/// <summary>
	/// Shows the same sprite on every profile image, then starts a coroutine that uploads the raw
	/// texture.
	/// </summary>
	public void SetFacebookImage(Sprite img, Texture2D tex)
	{
		MenuProfileImage.sprite = img;
		ProfileImage.sprite = img;
		LBProfileImage.sprite = img;
		WProfileImage.sprite = img;
		MenuProfileImage.sprite = img;
		RewardsImage.sprite = img;

		Debug.Log("image set");
		StartCoroutine(UpdateAvatar(tex));
	}




	/// <summary>
	/// Coroutine that posts the auth token under the "Avatar" field and the texture as PNG bytes
	/// under "AvatarImage", then waits for the response.
	/// </summary>
	public IEnumerator UpdateAvatar(Texture2D img)
	{
		var form = new WWWForm();

		form.AddField("Avatar", PlayerPrefs.GetString("AuthToken"));

		Debug.Log("AvatarID set");

		form.AddBinaryData("AvatarImage", img.EncodeToPNG());

		// Generate a post request with the Urls and the form created just above
		WWW www = new WWW("https://venue.velvemex.com/updateAvatar.php", form);
		// Submit the post request

		yield return www;
		// The outcome is only logged: there is no retry and no profile state changes either way.
		if (string.IsNullOrEmpty(www.error) && www.isDone)
		{
		Debug.Log("New Avatar Sent " + www.text);
		}
		else
		{
		Debug.Log("Not Sent wiht error: "+www.error);
		}
	}


	/// <summary>
	/// Loads the image.
	/// </summary>
	private void LoadImage()
	{
		// FB players use an image file in persistentDataPath that must already exist, since
		// File.ReadAllBytes throws when it is missing.
		if (string.Equals(PlayerPrefs.GetString("Password"), "FB"))
		{
			string imagePath = string.Format("{0}/FBProfile.png", Application.persistentDataPath);
			Debug.Log(imagePath);
			byte[] bytes = File.ReadAllBytes(imagePath);
			// Texture2D.LoadImage resizes the texture to the decoded image, but the sprite below
			// always takes a 128 by 128 rectangle from the bottom-left corner.
			Texture2D texture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
			texture.LoadImage(bytes);

			Sprite fbSprite = Sprite.Create(texture, new Rect(0, 0, 128, 128), Vector2.zero);
			SetFacebookImage(fbSprite, texture);
		}
		else
		{
			int PlayerAvatarIndex = PlayerPrefs.GetInt("PlayerAvatar");
			// Index 3, for example, loads the resource "Avatars/Avatar3".
			Texture2D texFromResources = Resources.Load<Texture2D>(fileName + PlayerAvatarIndex.ToString());
			// With no matching resource the current sprites and colours stay as they are.
			if (texFromResources == null)
			{
				return;
			}

			Rect textureRect = new Rect(0, 0, texFromResources.width, texFromResources.height);
			Sprite avatarSprite = Sprite.Create(texFromResources, textureRect, new Vector2(0, 0));
			ProfileImage.sprite = avatarSprite;
			LBProfileImage.sprite = avatarSprite;
			WProfileImage.sprite = avatarSprite;
			MenuProfileImage.sprite = avatarSprite;
			RewardsImage.sprite = avatarSprite;

			// Opaque white makes each image draw its sprite untinted at full alpha.
			Color _color = new Color(1, 1, 1, 1);
			this.ProfileImage.color = _color;
			LBProfileImage.color = _color;
			WProfileImage.color = _color;
			MenuProfileImage.color = _color;
			RewardsImage.color = _color;
		}
	}



	#region Setters
	/// <summary>
	/// Unlike the other setters, this one also updates five text fields and saves to GameSparks.
	/// The avatar is re-sent as well, so AvatarIndex should be set before this call.
	/// </summary>
	public void SetUserName(string username)
	{
		this.Username = username;
		PlayerPrefs.SetString("PlayerUsername", this.Username);

		RewardsUsername.text = this.Username;
		UsernameText.text = Username;
		LBUsername.text = Username; 
		WUsername.text = Username;
		MenuUsername.text = Username; 

		this.SaveUsernameToGS();
		SaveAvatarToGS();
	}

	/// <summary>
	/// Each Save...ToGS helper builds a one-entry dictionary keyed like the matching PlayerPrefs
	/// key and hands it to UpdateJsonSet.
	/// </summary>
	private void SaveUsernameToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerUsername", Username);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	/// <summary>
	/// Writes the same value under both "PlayerName" and "PlayerFirstName", and updates the menu
	/// label on the singleton instance.
	/// </summary>
	public void SetFirstName(string firstName)
	{
		this.FirstName = firstName;
		PlayerPrefs.SetString("PlayerName", this.FirstName);
		PlayerPrefs.SetString("PlayerFirstName", this.FirstName);
		ProfileManager.Instance.MenuName.text = FirstName;
	}


	private void SaveFirstNameToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerFirstName", FirstName);
		jsonData.Add("PlayerName", FirstName);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetLastName(string lastName)
	{
		this.LastName = lastName;
		PlayerPrefs.SetString("PlayerLastName", this.LastName);
	}


	private void SaveLastNameToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerLastName", LastName);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	/// <summary>
	/// Saves the venue short name to GS.
	/// </summary>
	/// <param name="sessionShortName">Session short name.</param>
	public void SaveVenueShortNameToGS(string sessionShortName)
	{
		Debug.Log("shortname saved " + sessionShortName);
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("VenueShortName", sessionShortName);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetGender(string gender)
	{
		this.Gender = gender;
		PlayerPrefs.SetString("PlayerGender", this.Gender);
	}

	private void SaveGenderToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerGender", Gender);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetEmail(string email)
	{
		this.Email = email;
		PlayerPrefs.SetString("PlayerEmail", this.Email);
	}

	/// <summary>
	/// SetNames reads this value back under the same key spelling, so both places must change
	/// together.
	/// </summary>
	public void SetTempRewardsPlatformID(string iD)
	{
		TempRewardsRegisterID = iD;
		PlayerPrefs.SetString("TempRewardsPlatfromID", TempRewardsRegisterID);
	}


	private void SaveEmailToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerEmail", Email);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetDOB(string birthDateMonth)
	{
		BirthDateMonth = birthDateMonth;
		PlayerPrefs.SetString("PlayerDOB", this.BirthDateMonth);
	}

	private void SaveDOBToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerDOB", BirthDateMonth);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetAge(int age)
	{
		this.Age = age;
		PlayerPrefs.SetInt("PlayerAge", this.Age);
	}

	/// <summary>
	/// An index of -1 means no change: nothing is stored or redrawn. Any other value is persisted
	/// and redrawn at once through LoadImage, which takes the FB path instead when the password is
	/// "FB".
	/// </summary>
	public void SetAvatarIndex(int avatarIndex)
	{
		if (avatarIndex == -1)
		{
			return;
		}

		this.AvatarIndex = avatarIndex;
		PlayerPrefs.SetInt("PlayerAvatar", this.AvatarIndex);
		LoadImage();
	}

	/// <summary>
	/// FB players store the auth token under PlayerAvatar and the others store the integer index,
	/// so the value's type on the server depends on login type.
	/// </summary>
	private void SaveAvatarToGS()
	{
		Debug.Log("SaveAvatarToGS");
		var jsonData = new Dictionary<string, object>();
		if (string.Equals(PlayerPrefs.GetString("Password"), "FB"))
		{
			jsonData.Add("PlayerAvatar", PlayerPrefs.GetString("AuthToken"));
			Debug.Log("avator token updated");

		}
		else
		{
			jsonData.Add("PlayerAvatar", AvatarIndex);
		}
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}
	#endregion



	/// <summary>
	/// PlayerPrefs.GetString returns an empty string for missing keys, so on a fresh install these
	/// fields become empty and the empty username is still sent to GameSparks.
	/// </summary>
	public void SetNames()
	{
		string email = PlayerPrefs.GetString("PlayerEmail");
		string firstName = PlayerPrefs.GetString("PlayerFirstName");
		string username = PlayerPrefs.GetString("PlayerUsername");
		string iD = PlayerPrefs.GetString("TempRewardsPlatfromID");

		SetEmail(email);
		SetFirstName(firstName);
		SetUserName(username);
		SetTempRewardsPlatformID(iD);
	}

	public void SetMobileNumber(string mobileNumber)
	{
		this.MobileNumber = mobileNumber;
		PlayerPrefs.SetString("PlayerNumber", mobileNumber);
	}

	private void SaveMobileNumberToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerNumber", MobileNumber);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	public void SetHomeVenue(string venue)
	{
		this.HomeVenue = venue;
		PlayerPrefs.SetString("PlayerHomeVenue", venue);
	}

	private void SaveHomeVenueToGS()
	{
		var jsonData = new Dictionary<string, object>();
		jsonData.Add("PlayerHomeVenue", HomeVenue);
		GamesparksManager.Instance.UpdateJsonSet(jsonData);
	}

	#region Private Setters Only

	/// <summary>
	/// The GameSparks id is only ever taken from the server profile's "GSPlayerId" key.
	/// </summary>
	private void SetGamesparksId(string gamesparksId)
	{
		this.GamesparksId = gamesparksId;
	}

	#endregion

	#region GamesParks 

	public void LoadAgeFromGS()
	{
		// The same pattern runs in each loader: check the key in the cached GSProfile, then call
		// the public setter so PlayerPrefs stays in step.
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerAge";
		if (gsProfile.ContainsKey(key))
		{
			int age = gsProfile.GetInt(key).Value;
			SetAge(age);
		}
	}

	public void LoadDOBFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerDOB";
		if (gsProfile.ContainsKey(key))
		{
			Debug.Log(key);
			string birthDate = gsProfile.GetString(key);
			Debug.Log("loadfromGS");
			Debug.Log(birthDate);
			SetDOB(birthDate);
		}
	}

	public void LoadAvatarFromGS()
	{
		Debug.Log("Load Avatar from GS");
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerAvatar";
		if (gsProfile.ContainsKey(key))
		{
			int avatarIndex = gsProfile.GetInt(key).Value;
			SetAvatarIndex(avatarIndex);
		}
	}

	private void LoadRegisterDateFromGS()
	{
		// The key is spelled as the server profile stores it. When it is absent,
		// RegistrationTimeStamp keeps its earlier value.
		string key = "RegisrationTimestamp";
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		if (gsProfile.ContainsKey(key))
		{
			// The parse uses the current culture; a value it cannot read falls back to yesterday.
			System.DateTime registerTimestamp;
			if (!System.DateTime.TryParse(gsProfile.GetString(key), out registerTimestamp))
				registerTimestamp = System.DateTime.Now.AddDays(-1);
			RegistrationTimeStamp = registerTimestamp;
		}
	}

	private void LoadHomeVenueFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerHomeVenue";
		if (gsProfile.ContainsKey(key))
		{
			string venue = gsProfile.GetString(key);
			SetHomeVenue(venue);
		}
	}

	public void LoadFirstNameFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerFirstName";
		if (gsProfile.ContainsKey(key))
		{
			string firstName = gsProfile.GetString(key);
			SetFirstName(firstName);
		}
	}

	public void LoadLastNameFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerLastName";
		if (gsProfile.ContainsKey(key))
		{
			string Lastname = gsProfile.GetString(key);
			SetLastName(Lastname);
		}
	}
	public void LoadUserNameFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerUsername";
		if (gsProfile.ContainsKey(key))
		{
			string username = gsProfile.GetString(key);
			SetUserName(username);
		}
	}

	public void LoadMobileNumberFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerNumber";
		if (gsProfile.ContainsKey(key))
		{
			string mobileNumber = gsProfile.GetString(key);
			SetMobileNumber(mobileNumber);
		}
	}

	public void LoadEmailFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerEmail";
		if (gsProfile.ContainsKey(key))
		{
			string email = gsProfile.GetString(key);
			SetEmail(email);
		}
	}

	public void LoadGenderFromGS()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "PlayerGender";
		if (gsProfile.ContainsKey(key))
		{
			string Gender = gsProfile.GetString(key);
			SetGender(Gender);
		}
	}

	public void LoadGameSparksId()
	{
		GSData gsProfile = GamesparksManager.Instance.GSProfile;
		string key = "GSPlayerId";
		if (gsProfile.ContainsKey(key))
		{
			string gamesparksId = gsProfile.GetString(key);
			SetGamesparksId(gamesparksId);
		}
	}

	#endregion

	#region prefference 
	/// <summary>
	/// PlayerPrefs.GetInt returns 0 when the key is missing, so a new player gets avatar index 0.
	/// </summary>
	public void GetAvatarFromPrefs()
	{
		int avatarIndex = PlayerPrefs.GetInt("PlayerAvatar");
		SetAvatarIndex(avatarIndex);
	}
	#endregion


	/// <summary>
	/// Updates only properties and PlayerPrefs; nothing is sent to GameSparks here, and username,
	/// email and avatar stay as they are.
	/// </summary>
	public void UpdateProfile(RegisterResponse model)
	{
		SetFirstName(model.firstName);
		SetLastName(model.lastName);
		SetAge(model.age);
		SetMobileNumber(model.phoneNumber);
		SetDOB(model.birthDate);
		SetGender(model.sex.GetGenderByInitial());
	}

	/// <summary>
	/// The avatar is set before the username because SetUserName re-sends the avatar to GameSparks;
	/// an avatarIndex of -1 keeps the current one.
	/// </summary>
	public void UpdateProfile(UserInfoChangeRequest model)
	{
		SetAvatarIndex(model.avatarIndex);
		SetUserName(model.userName);
		SetFirstName(model.firstName);
		SetLastName(model.lastName);
		SetAge(model.age);
		SetMobileNumber(model.phoneNumber);
		SetDOB(model.birthDate);
		SetAge(model.age);
		SetEmail(model.email);
		SetGender(model.sex.GetGenderByInitial());
	}

}
