/*
 * Hold login, registration and Facebook account data, normalizing input in their constructors.
 * Names, usernames and the home venue are trimmed and lowercased, while passwords, emails and the
 * rewards platform ID are only trimmed. RegisterModel and FacebookModel turn null or empty input
 * into string.Empty.
 */
using System;
using UnityEngine;

public class RegisterModel
{
	public RegisterModel(string name, string username, string password, string email, string homeVenue)
	{
		// Only the first space-separated word is kept: "Ann Lee" becomes "ann". Trim runs after
		// the split, so a leading space yields an empty name.
		Name = string.IsNullOrEmpty(name) ? string.Empty : name.Split (' ') [0].ToLower().Trim();
		Username = string.IsNullOrEmpty(username) ? string.Empty : username.ToLower().Trim();
		Password = string.IsNullOrEmpty(password) ? string.Empty : password.Trim();
		Email = string.IsNullOrEmpty(email) ? string.Empty : email.Trim();
		HomeVenue = string.IsNullOrEmpty (homeVenue) ? string.Empty : homeVenue.ToLower ().Trim ();
	}

    public string Name
    {
        get;
        set;
    }

    public string Username
    {
        get;
        set;
    }

    public string Password
    {
        get;
        set;
    }

    public string Email
    {
        get;
        set;
    }

    public string HomeVenue
    {
        get;
        set;
    }
}

public class LoginModel
{
    public LoginModel(string username, string password, bool isFirstLogin=false)
    {
        // There is no null guard here, so a null username or password throws.
        Username = username.ToLower().Trim();
        Password = password.Trim();
        IsFirstLogin = isFirstLogin;
    }
    
    public string Username
    {
        get;
        set;
    }

    public string Password
    {
        get;
        set;
    }

    public bool IsFirstLogin
    {
        get;
        set;
    }
}

public class FacebookModel
{
    public FacebookModel(string name, string username, string email, string ID)
    {
        Name = string.IsNullOrEmpty(name) ? string.Empty : name.Split(' ')[0].ToLower().Trim();
        Username = string.IsNullOrEmpty(username) ? string.Empty : username.ToLower().Trim();
        Email = string.IsNullOrEmpty(email) ? string.Empty : email.Trim();
        // The ID is trimmed but keeps its case.
        RewardsPlatformID = string.IsNullOrEmpty(ID) ? string.Empty : ID.Trim();
    }

    public string Name
    {
        get;
        set;
    }

    public string Username
    {
        get;
        set;
    }

    public string Email
    {
        get;
        set;
    }

    public string RewardsPlatformID
    {
        get;
        set;
    }
}
