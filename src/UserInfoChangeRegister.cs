/*
 * Drives the profile-edit form. Awake fixes the field names, and Start binds each name to a child
 * component under the panel and reads the avatar component. InitializeFromPrefs fills the fields
 * from the stored profile, and SubmitForm validates everything and sends an update request. The
 * FieldScript and NewDropDown instances are held both in named fields and in two lists, and
 * validation walks the lists. Errors share one text and scroll the panel back to the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crosstales.BWF.Manager;
using Crosstales.BWF.Model;
using Crosstales.BWF.Provider;
using UnityEngine;
using UnityEngine.UI;

public class UserInfoChangeRegister : Singleton<UserInfoChangeRegister> {
    public RectTransform UserInfoChangePanel;
    AvatarManager AvaManager;
    public ScrollRect Scroll;

    public Text OverallErrorText;

    FieldScript UserName;
    FieldScript FirstName;
    FieldScript LastName;
    FieldScript MobileNum;
    FieldScript Birthdate;
    FieldScript Email;
    FieldScript Age;
    NewDropDown Gender;
    List<string> fieldNames;
    List<FieldScript> fieldScripts;
    List<NewDropDown> optionScripts;

    List<BadWordProviderText> providers;
    List<string> sources;

    void Awake()
    {
        // Gathers the names of every bad-word source found in the scene; sources stays null when
        // no provider exists.
        providers = FindObjectsOfType<BadWordProviderText>().ToList();
        providers.ForEach(x =>
        {
            if (sources == null)
            {
                sources = new List<string>();
            }
            sources.AddRange(x.Sources.Select(y => y.Name).ToList());
        });
        // Set in Awake so the list exists before Start calls InitializeFields; each entry must
        // also match a child name under the base path.
        fieldNames = new List<string>
                     {
                         "UserName",
                         "FirstName",
                         "LastName",
                         "MobileNumber",
                         "BirthDate",
                         "Email",
                         "Age",
                         "Gender"
                     };
    }

    public void Start() {
        InitializeFields(UserInfoChangePanel, "InfoPanel/InputPanel/ScrollablePanel/FieldsPanel/");
        // The panel's second child is expected to carry the AvatarManager whose current avatar is
        // sent with the request.
        AvaManager = UserInfoChangePanel.GetChild(1).GetComponent<AvatarManager>();
    }

    public void InitializeFields(RectTransform panel, string basePath) {
        fieldScripts = new List<FieldScript>();
        optionScripts = new List<NewDropDown>();
        // The switch follows fieldNames, so fieldScripts and optionScripts hold components in that
        // order; a name with no case is skipped.
        foreach (var field in fieldNames) {
            switch (field) {
                case "UserName":
                    UserName = panel.Find(basePath + field).GetComponent<FieldScript>();
                    // The same rule as the registration form's username: a leading letter and at
                    // least four characters, digits allowed.
                    UserName.Initialize(field, "^[a-zA-Z][0-9a-zA-Z'-.]{3,}$",
                                        InputField.ContentType.Alphanumeric);
                    fieldScripts.Add(UserName);
                    break;
                case "FirstName":
                    FirstName = panel.Find(basePath + field).GetComponent<FieldScript>();
                    FirstName.Initialize(field, "^[a-zA-Z'-]{2,}$",
                                         InputField.ContentType.Name);
                    fieldScripts.Add(FirstName);
                    break;
                case "LastName":
                    LastName = panel.Find(basePath + field).GetComponent<FieldScript>();
                    LastName.Initialize(field, "^[a-zA-Z'-]{2,}$",
                                        InputField.ContentType.Name);
                    fieldScripts.Add(LastName);
                    break;
                case "MobileNumber":
                    MobileNum = panel.Find(basePath + field).GetComponent<FieldScript>();
                    // Exactly ten digits, with no separators.
                    MobileNum.Initialize(field, "^[0-9]{10}$",
                                         InputField.ContentType.IntegerNumber);
                    fieldScripts.Add(MobileNum);
                    break;
                case "BirthDate":
                    Birthdate = panel.Find(basePath + field).GetComponent<FieldScript>();
                    // Two digits, a slash, two digits, e.g. 07/11; the customised label asks for
                    // day then month.
                    Birthdate.Initialize(field, "^[0-9]{2}\\/[0-9]{2}$",
                                         InputField.ContentType.Standard);
                    Birthdate.Customise(field + " (DD/MM) ", ResultType.NONE);
                    fieldScripts.Add(Birthdate);
                    break;
                case "Email":
                    Email = panel.Find(basePath + field).GetComponent<FieldScript>();
                    Email.Initialize(field, "^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$",
                                     InputField.ContentType.EmailAddress);
                    fieldScripts.Add(Email);
                    break;
                case "Age":
                    Age = panel.Find(basePath + field).GetComponent<FieldScript>();
                    // Two digits with a non-zero first, so only ages 10 to 99 pass.
                    Age.Initialize(field, "^[1-9][0-9]$", InputField.ContentType.IntegerNumber);
                    fieldScripts.Add(Age);
                    break;
                case "Gender":
                    Gender = panel.Find(basePath + field).GetComponent<NewDropDown>();
                    Gender.Initialize("Select Gender", "Gender");
                    Gender.Initialize(new List<string> {"Male", "Female", "Other"});
                    optionScripts.Add(Gender);
                    break;
            }
        }
    }

    public void InitializeFromPrefs()
    {
        // Each stored value goes through Utility.GetValidString before reaching its field; the
        // gender is selected only when one is stored, otherwise the dropdown keeps its state.
        UserName.SetValue(Utility.GetValidString(ProfileManager.Instance.Username));
        FirstName.SetValue(Utility.GetValidString(ProfileManager.Instance.FirstName));
        LastName.SetValue(Utility.GetValidString(ProfileManager.Instance.LastName));
        MobileNum.SetValue(Utility.GetValidString(ProfileManager.Instance.MobileNumber));
        Birthdate.SetValue(Utility.GetValidString(ProfileManager.Instance.BirthDateMonth));
        Email.SetValue(Utility.GetValidString(ProfileManager.Instance.Email));
        Age.SetValue(Utility.GetValidString(ProfileManager.Instance.Age));
        if (!string.IsNullOrEmpty(ProfileManager.Instance.Gender))
        {
            Gender.SelectValue(ProfileManager.Instance.Gender);
        }
    }

    public void SubmitForm()
    {
        var age = 0;
        // TryParse leaves age at 0 when the text is empty or not a number.
        Int32.TryParse(Age.Value, out age);
        var gender = Gender.Value;
        // Validation runs on every dropdown and field before AreFieldsValid reads their IsValid
        // flags.
        optionScripts.ForEach(x => x.Validate());
        fieldScripts.ForEach(x => x.Validate());
        if (AreFieldsValid())
        {
            Debug.Log(AvaManager.currentAvatar);
            // Gender is reduced to its first letter, so Male is sent as M; no selection sends an
            // empty string.
            var request = new UserInfoChangeRequest(UserName.Value, FirstName.Value,
                                                    LastName.Value,
                                                    MobileNum.Value, Birthdate.Value, age,
                                                    string.IsNullOrEmpty(gender)
                                                        ? string.Empty
                                                        : gender.Substring(0, 1),
                                                    Email.Value,
                                                    AvaManager.currentAvatar);
            SendRegisterInfo(request);
        }
        else
        {
            ShowError("Some informaiton is not filled correctly.");
        }
    }

    void EmailAlreadyExist() {
        Email.SetError("This email already exists");
        OverallErrorText.text = "This email already exists";
        // A normalized vertical position of 1 is the top of the scroll view.
        Scroll.verticalNormalizedPosition = 1f;
    }

    public void OnExistingUsername() {
        UserName.SetError("Username already taken");
        OverallErrorText.text = "Username already taken";
        Scroll.verticalNormalizedPosition = 1f;
    }

    public void ResetPanel() {
        OverallErrorText.text = string.Empty;
        Scroll.verticalNormalizedPosition = 1f;
    }

    public bool AreFieldsValid() {
        // True only when every text field and every dropdown in the two lists reports IsValid; All
        // returns true for an empty list.
        return fieldScripts.All(x => x.IsValid) && optionScripts.All(x => x.IsValid);
    }

    void SendRegisterInfo(UserInfoChangeRequest model)
	{
        GamesparksManager.StartLoading();
		GamesparksManager.Instance.UpdateUserInformation(model);
        GamesparksManager.StopLoading();
	}

    public void ShowError(string error) {
        OverallErrorText.text = error;
        Scroll.verticalNormalizedPosition = 1f;
    }
}
