using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using UnityEngine;

namespace PRIROFEN.SDKs.Facebook
{
    /// <summary>
    /// Singleton over the Facebook SDK: the social login and the link share. A social login is
    /// marked by the saved password "FB", the "AuthToken" pref and FBProfile.png in the persistent
    /// data folder. A new social player picks a username and home venue
    /// (FacebookExtraDetailsManager) before the account is made.
    /// </summary>
    public class FacebookProfileManager : Singleton<FacebookProfileManager>
    {
        private const string ShareUrl = "http://game-server.example/";

        private readonly List<string> readPermissions = new List<string>() { "public_profile", "email" };

        // The signed-in player's Facebook details, kept until the account is made.
        private FacebookModel profile;

        private bool autoLogin;

        public void Start()
        {
            if (!FB.IsInitialized)
            {
                FB.Init(OnInitComplete);
            }
            else
            {
                OnInitComplete();
            }
        }

        /// <summary>
        /// Loader.CheckAutoLogin leaves a saved social login alone, so it is resumed here, in the
        /// login scene only.
        /// </summary>
        private void OnInitComplete()
        {
            if (string.Equals(PlayerPrefs.GetString("Password"), "FB") && !string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerUsername")) && FindObjectOfType<Loader>() != null)
            {
                autoLogin = true;
                GamesparksManager.StartLoading();
                Login();
            }
        }

        public void FBLogin()
        {
            autoLogin = false;
            GamesparksManager.StartLoading();

            if (!FB.IsInitialized)
            {
                FB.Init(Login);
                return;
            }

            Login();
        }

        private void Login()
        {
            FB.LogInWithReadPermissions(readPermissions, OnLoginResult);
        }

        private void OnLoginResult(ILoginResult result)
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
            {
                Debug.Log("Facebook login cancelled or failed: " + result.Error);
                GamesparksManager.StopLoading();

                // A failed automatic login falls back to the login screen.
                if (autoLogin && FindObjectOfType<Loader>() != null)
                {
                    Loader.Instance.ShowLogin();
                }
                return;
            }

            PlayerPrefs.SetString("AuthToken", AccessToken.CurrentAccessToken.TokenString);
            FB.API("/me?fields=id,name,email", HttpMethod.GET, OnProfileResult);
        }

        private void OnProfileResult(IGraphResult result)
        {
            if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
            {
                Debug.Log("Facebook profile error: " + result.Error);
                GamesparksManager.StopLoading();
                return;
            }

            profile = new FacebookModel(GetValue(result, "name"), string.Empty, GetValue(result, "email"), GetValue(result, "id"));
            FB.API("/me/picture?type=square&width=128&height=128", HttpMethod.GET, OnPictureResult);
        }

        private void OnPictureResult(IGraphResult result)
        {
            // ProfileManager reads FBProfile.png for every social player, so a blank picture is
            // saved when Facebook gives none.
            Texture2D picture = result.Texture;
            if (!string.IsNullOrEmpty(result.Error) || picture == null)
            {
                Debug.Log("Facebook picture error: " + result.Error);
                picture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
            }
            File.WriteAllBytes(string.Format("{0}/FBProfile.png", Application.persistentDataPath), picture.EncodeToPNG());

            PlayerPrefs.SetString("Password", "FB");
            PlayerPrefs.SetString("PlayerEmail", profile.Email);
            PlayerPrefs.SetString("PlayerName", profile.Name);
            PlayerPrefs.SetString("PlayerFirstName", profile.Name);
            PlayerPrefs.SetString("TempRewardsPlatfromID", profile.RewardsPlatformID);

            // A known social player goes on to the Game scene; a new one picks a username first.
            GamesparksManager.Instance.FacebookLogin(profile, OnNewSocialPlayer);
        }

        private void OnNewSocialPlayer()
        {
            GamesparksManager.StopLoading();
            Loader.Instance.ShowFBUsernameSelectorPanel(true);
        }

        /// <summary>
        /// The username selector's submit button: makes the social player's account with the
        /// chosen username and home venue.
        /// </summary>
        public void SubmitExtraDetails()
        {
            if (profile == null)
            {
                Debug.Log("No Facebook login to complete");
                return;
            }

            var details = FacebookExtraDetailsManager.Instance;
            if (!details.IsValid())
            {
                return;
            }

            GamesparksManager.StartLoading();
            var model = new FacebookModel(profile.Name, details.UserName.Value, profile.Email, profile.RewardsPlatformID);
            GamesparksManager.Instance.RegisterFacebookPlayer(model, details.HomeVenue.Value, OnExistingUsername);
        }

        private void OnExistingUsername()
        {
            GamesparksManager.StopLoading();
            FacebookExtraDetailsManager.Instance.UserName.SetError("Username already taken");
        }

        /// <summary>
        /// Shares the game's link on Facebook, signing in first if needed. The number GameManager
        /// passes (20) is only logged: no caller shows what it is for.
        /// </summary>
        public void ShareLink(int value)
        {
            Debug.Log("Facebook share " + value);

            if (!FB.IsInitialized)
            {
                FB.Init(() => ShareLink(value));
                return;
            }

            if (!FB.IsLoggedIn)
            {
                FB.LogInWithReadPermissions(readPermissions, (result) =>
                {
                    if (FB.IsLoggedIn)
                    {
                        Share();
                    }
                    else
                    {
                        Debug.Log("Facebook share needs a login: " + result.Error);
                    }
                });
                return;
            }

            Share();
        }

        private void Share()
        {
            FB.ShareLink(new Uri(ShareUrl), "Trivia night", "Think you're smarter than me? Let's play and see. There are Rewards and it's all FREE!", null, OnShareResult);
        }

        private void OnShareResult(IShareResult result)
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("Facebook share cancelled or failed: " + result.Error);
                return;
            }

            Debug.Log("Facebook share done: " + result.PostId);
        }

        private static string GetValue(IGraphResult result, string key)
        {
            object value;
            return result.ResultDictionary.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }
    }
}
