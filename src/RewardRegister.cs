/*
 * Builds, prefills, validates and submits a rewards registration form. Awake gathers source names
 * from every BadWordProviderText in the scene and fixes the field order. Start then finds each
 * field's component under a fixed path in the panel and gives it a pattern and content type.
 * InitializeFromPrefs and SubmitForm use the field references that InitializeFields sets, so it
 * must run first. SubmitForm validates every field and the dropdown, and only when all pass and
 * terms are accepted does SendRegisterInfo start a RewardsPlatform coroutine to register, sign in
 * or sign up.
 */
using GameSparks.Api.Requests;
using Crosstales.BWF.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RewardRegister : Singleton<RewardRegister>
{
	#region References

	public RectTransform RewardRegistrationPanel;

	/// <summary>
	/// Assigned only by InitializeFields; null until it has run.
	/// </summary>
	private FieldScript FirstName, LastName, MobileNum, Birthdate, Email, Age;
    private NewDropDown Gender;

    public Toggle Terms, Offers;

    public Text GenderError, TermsError, EmailError;

	#endregion

    #region Fields

    /// <summary>
    /// Each name is also the child object name under the base path, and its order sets the order
    /// fields are added to fieldScripts.
    /// </summary>
    private List<string> fieldNames;

    private List<FieldScript> fieldScripts;
    private List<NewDropDown> optionScripts;

	// swear words
	private List<BadWordProviderText> providers;
	private List<string> sources;

	#endregion

	private void Awake()
	{
		// swear words
		providers = FindObjectsOfType<BadWordProviderText>().ToList();
		// The list is created lazily, so sources stays null when the scene has no providers.
		providers.ForEach(x =>
		{
			if(sources == null)
				sources = new List<string>();
			sources.AddRange(x.Sources.Select(y => y.Name).ToList());
		});

		fieldNames = new List<string>() { "FirstName", "LastName", "MobileNumber", "BirthDate", "Email", "Age", "Gender" };
	}

	public void Start()
	{
		// Each field name is appended to this path, e.g.
		// "InputPanel/ScrollablePanel/FieldsPanel/Email".
		this.InitializeFields(RewardRegistrationPanel, "InputPanel/ScrollablePanel/FieldsPanel/");
	}

	public void InitializeFields(RectTransform panel, string basePath)
	{
		// New lists on each call, so calling again replaces the validators rather than adding
		// duplicates.
		this.fieldScripts = new List<FieldScript>();
        this.optionScripts = new List<NewDropDown>();

		foreach (var field in fieldNames)
		{

			// A name with no matching case is skipped.
			switch (field)
			{
				case "FirstName":
					this.FirstName = panel.Find(basePath + field).GetComponent<FieldScript>();
					// Needs two or more letters, apostrophes or hyphens: "O'Neil" matches, "A"
					// does not.
					this.FirstName.Initialize(field, @"^[a-zA-Z'-]{2,}$", InputField.ContentType.Custom);
                    this.fieldScripts.Add(FirstName);
					break;

				case "LastName":
					this.LastName = panel.Find(basePath + field).GetComponent<FieldScript>();
					this.LastName.Initialize(field, @"^[a-zA-Z'-]{2,}$", InputField.ContentType.Custom);
                    this.fieldScripts.Add(LastName);
					break;

				case "MobileNumber":
					this.MobileNum = panel.Find(basePath + field).GetComponent<FieldScript>();
					// Exactly ten digits, e.g. "0123456789"; nine or eleven digits fail.
					this.MobileNum.Initialize(field, @"^[0-9]{10}$", InputField.ContentType.IntegerNumber);
                    this.fieldScripts.Add(MobileNum);
                    break;

				case "BirthDate":
					this.Birthdate = panel.Find(basePath + field).GetComponent<FieldScript>();
                    // Two digits, a slash, two digits, e.g. "07/12"; only the shape is matched, so
                    // "31/02" also passes.
                    this.Birthdate.Initialize(field, @"^[0-9]{2}\/[0-9]{2}$", InputField.ContentType.Standard);
                    this.Birthdate.Customise(field + " (DD/MM) ", ResultType.NONE);
					this.fieldScripts.Add(Birthdate);
					break;

				case "Email":
					this.Email = panel.Find(basePath + field).GetComponent<FieldScript>();
					this.Email.Initialize(field, @"^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$", InputField.ContentType.EmailAddress);
                    this.fieldScripts.Add(Email);
                    break;

				case "Age":
					this.Age = panel.Find(basePath + field).GetComponent<FieldScript>();
					// Only two-digit values from 10 to 99 pass; "9" and "100" fail.
					this.Age.Initialize(field, @"^[1-9][0-9]$", InputField.ContentType.IntegerNumber);
                    this.fieldScripts.Add(Age);
                    break;

                case "Gender":
                    this.Gender = panel.Find(basePath + field).GetComponent<NewDropDown>();
                    this.Gender.Initialize("Select Gender", "Gender");
                    this.Gender.Initialize(new List<string>() { "Male", "Female", "Other" });
                    this.optionScripts.Add(Gender);
                    break;
			}

		}
    }

    public void InitializeFromPrefs()
    {
		this.FirstName.SetValue(Utility.GetValidString(ProfileManager.Instance.FirstName));
		this.LastName.SetValue(Utility.GetValidString(ProfileManager.Instance.LastName));
		this.MobileNum.SetValue(Utility.GetValidString(ProfileManager.Instance.MobileNumber));
		this.Birthdate.SetValue(Utility.GetValidString(ProfileManager.Instance.BirthDateMonth));
		this.Email.SetValue(Utility.GetValidString(ProfileManager.Instance.Email));
		this.Age.SetValue(Utility.GetValidString(ProfileManager.Instance.Age));
        if(!String.IsNullOrEmpty(ProfileManager.Instance.Gender))
            this.Gender.SelectValue(ProfileManager.Instance.Gender);
        // Both toggles are cleared each time, so consent must be given again before submitting.
        this.Terms.isOn = false;
        this.Offers.isOn = false;
	}

	public void SubmitForm()
	{

		int num = 0;
		// If parsing fails num stays 0, so an empty Age is sent as 0.
		Int32.TryParse(this.Age.Value, out num);

        var gender = Gender.Value;

        // Gender is sent as its first letter only, e.g. "Female" becomes "F"; an empty value stays
        // empty.
        var model = new RewardsRegisterRequest(FirstName.Value, LastName.Value, MobileNum.Value, Birthdate.Value, num, String.IsNullOrEmpty(gender) ? String.Empty : gender.Substring(0, 1), Terms.isOn, Offers.isOn);

        // Every control is validated before the check below, so all errors show at once;
        // AreFieldsValid uses All, which stops at the first invalid control.
        this.optionScripts.ForEach(x => x.Validate());
        this.fieldScripts.ForEach(x => x.Validate());

		// Called on its own so the terms error text is updated even when field validation fails
		// and the && below skips it.
		AcceptedTOS(model);

		if (this.AreFieldsValid() && AcceptedTOS(model))
			this.SendRegisterInfo(model);
	}

	public bool AreFieldsValid()
	{
        // Reads IsValid as left by the last Validate call and does not validate again.
        return this.fieldScripts.All(x => x.IsValid) && this.optionScripts.All(x => x.IsValid);
    }

	public bool AcceptedTOS(RewardsRegisterRequest model)
	{
		if (!model.acceptedTos)
			TermsError.text = "You must accept terms and conditions";
		else
			TermsError.text = String.Empty;
		return model.acceptedTos;
	}

	private void ClearErrors()
	{
		TermsError.text = String.Empty;
		GenderError.text = String.Empty;
	}

	private void SendRegisterInfo(RewardsRegisterRequest model)
	{
		// A rewards profile with a player id registers directly, tagged with the registration
		// venue id.
		if (RewardsPlatform.Instance.RewardsProfile != null && !string.IsNullOrEmpty(RewardsPlatform.Instance.RewardsProfile.RPPlayerId))
		{
			var venueId = VenueManager.Instance.GetRegistrationVenueId();
			model.playerId = RewardsPlatform.Instance.RewardsProfile.RPPlayerId;
			StartCoroutine(RewardsPlatform.Instance.RegisterForRewards(model, venueId));
		}
		else if (PlayerPrefs.GetString("Password").Equals("FB"))
		{
            StartCoroutine(RewardsPlatform.Instance.Signin());
		}
		else
		{
            StartCoroutine(RewardsPlatform.Instance.SignUp());
		}
	}

	public bool IsGenderValid()
	{
		// Returns the first dropdown, which is Gender with the current field list.
		return this.optionScripts.FirstOrDefault().IsValid;
	}
}
