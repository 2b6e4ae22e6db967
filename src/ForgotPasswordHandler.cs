/*
 * Drives the forgot-password flow. GenerateSecurityKey takes the typed username,
 * GetRegisteredEmail asks the GameSparks script for that account's email, and SendSecurityKey
 * mails a random key and also stores it in PlayerPrefs under "SecurityKey". ResetPassword then
 * checks the typed key against that stored value before asking the script to set the new password.
 * The stored key is the only state shared between the two halves of the flow, so a reset only
 * succeeds on the device that requested the key. Every entry point starts the GamesparksManager
 * loading indicator and stops it on each exit path.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using LitJson;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using GameSparks.Core;
using GameSparks.Api.Responses;

public class ForgotPasswordHandler : Singleton<ForgotPasswordHandler>
{
    public RectTransform ChangePasswordPanel;
    public InputField PasswordField;
    public InputField SecurityKey;
    public InputField UsernameField;
    public Text PassError, SecurityError, UsernameError;
    
    FieldScript Username, SsecurityKey, NewPassword;
    public RectTransform MessagePanel;

    public RectTransform LoginPanel;
    public Button GenerateKeyButton;

    public Text MailText;

    public void Start()
    {
        SetFormValueFromPrefs();
    }

    public void ShowForgotPasswordPanel()
    {
        ChangePasswordPanel.gameObject.SetActive(true);
        LoginPanel.gameObject.SetActive(false);
    }

    public void GenerateSecurityKey()
    {
        GamesparksManager.StartLoading();
        // The username is lowercased here and in ResetPassword, so lookup and reset use the same
        // form.
        string username = UsernameField.text.Trim().ToLower();

        bool valid = !string.IsNullOrEmpty(username);

        if(!valid)
        {
            UsernameError.text = "Please enter a valid Username";
            GamesparksManager.StopLoading();
            return;
        }
        else
        {
            UsernameError.text = string.Empty;
        }

        // The loading indicator started above is stopped inside GetRegisteredEmail's response
        // callback.
        GetRegisteredEmail(username);
    }

    public void ResetPassword()
    {
        GamesparksManager.StartLoading();

        string username = UsernameField.text.Trim().ToLower();
        // The reset request is sent only when AreDetailsValid passes; otherwise just the loading
        // indicator is stopped.
        bool valid = AreDetailsValid();
        if(valid)
        {
            string jsn = JsonMapper.ToJson(new Dictionary<string, string>()
            { 
                { "action", "resetPassword" },
                { "username", username },
                { "securityKey", SecurityKey.text.Trim() },
                { "newPassword" , PasswordField.text.Trim() } });

            GSRequestData data = new GSRequestData(jsn);
            // The server script receives the action, the key and the new password through script
            // data, and the request's own password is left empty.
            new AuthenticationRequest().SetUserName(username).SetPassword(string.Empty).SetScriptData(data).Send((response) =>
            {
                GamesparksManager.StopLoading();
                if (response.Errors != null && response.HasErrors)
                {
                    Debug.Log("Success");
                }

                // The panels switch back to login whatever the response contains.
                ChangePasswordPanel.gameObject.SetActive(false);
                LoginPanel.gameObject.SetActive(true);
            });
        }
        else
        {
            GamesparksManager.StopLoading();
        }
    }

    public void GetRegisteredEmail(string username)
    {
        Debug.Log("Get Registered Email");

        string jsn = JsonMapper.ToJson(new Dictionary<string, string>()
        { { "username", username },
          { "action", "getmail"}});

        GSRequestData data = new GSRequestData(jsn);

        // The script returns the address in the response's Errors under "email", and only a
        // non-empty address leads to a key being mailed.
        new AuthenticationRequest().SetUserName(username).SetPassword(string.Empty).SetScriptData(data).Send((response) =>
        {
            if (response.Errors != null && response.Errors.ContainsKey("email"))
            {
                string mail = response.Errors.GetString("email");
                if (!string.IsNullOrEmpty(mail))
                {
                    // SendSecurityKey starts and stops its own loading indicator inside this
                    // callback, before the stop that follows.
                    SendSecurityKey(mail, username);
                    Debug.Log("Email found");
                }
                else
                {
                    Debug.Log("Email not found");
                }

                GamesparksManager.StopLoading();
            }
            else
            {
                GamesparksManager.StopLoading();
            }

        });
    }

    public void ResetFields()
    {
        PasswordField.text = string.Empty;
        SecurityKey.text = string.Empty;
        UsernameField.text = string.Empty;
        PassError.text = string.Empty;
        SecurityError.text = string.Empty;
        UsernameError.text = string.Empty;
    }

    /// <summary>
    /// Checks all three fields without stopping at the first failure, so every error label is
    /// updated in one pass.
    /// </summary>
    bool AreDetailsValid()
    {
        bool valid = true;

        string security = SecurityKey.text.Trim();
        string pass = PasswordField.text.Trim();
        string username = UsernameField.text.Trim().ToLower();
        // This is the key saved by SendSecurityKey in this device's PlayerPrefs; an unset key
        // reads as empty and matches no non-empty entry.
        string securePref = PlayerPrefs.GetString("SecurityKey");

        if(string.IsNullOrEmpty(security))
        {
            SecurityError.text = "Please enter the security key sent to your mail!";
            valid = false;
        }
        else
        {
            // The comparison is case-sensitive, so the key must be typed exactly as mailed.
            if (string.Compare(security, securePref) != 0)
            {
                SecurityError.text = "The security key did not match with generated one!";
                valid = false;
            }
            else
            {
                SecurityError.text = string.Empty;
            }
        }

        // The password must have at least 6 characters after trimming.
        if(string.IsNullOrEmpty(pass) || pass.Length < 6)
        {
            PassError.text = "Please enter a valid password!";
            valid = false;
        }
        else
        {
            PassError.text = string.Empty;
        }
     
        if(string.IsNullOrEmpty(username))
        {
            UsernameError.text = "Please enter a valid Username";
            valid = false;
        }
        else
        {
            UsernameError.text = string.Empty;
        }

        return valid;
    }

    public void SendSecurityKey(string toEmail, string username)
    {
        GamesparksManager.StartLoading();
        try
        {
            string generatedKey = Utility.GetRandomString();
            // The key is saved before sending, so it stays stored even if the mail fails.
            PlayerPrefs.SetString("SecurityKey", generatedKey);

            //SMTP host, port and password from the SMTP_HOST, SMTP_PORT and SMTP_PASSWORD settings, gmail by default
            string fromEmail = "noreply@mailer.example";
            string fromPassword = Environment.GetEnvironmentVariable("SMTP_PASSWORD") ?? "YOUR_SMTP_PASSWORD";
            using MailMessage mail = new MailMessage(fromEmail, toEmail);
            using SmtpClient client = new SmtpClient(Environment.GetEnvironmentVariable("SMTP_HOST") ?? "smtp.gmail.com", int.Parse(Environment.GetEnvironmentVariable("SMTP_PORT") ?? "587"));

            mail.Subject = "Trivia Smash Reset password";
            mail.Body = string.Format("Your security key to reset password for username {0} is : {1}", username, generatedKey);
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            client.UseDefaultCredentials = false;
            client.Credentials = new NetworkCredential(fromEmail, fromPassword);
            client.EnableSsl = true;
            // Sets a process-wide callback that accepts a server certificate only when there are
            // no SSL policy errors, which affects later connections validated through
            // ServicePointManager.
            ServicePointManager.ServerCertificateValidationCallback =
                delegate (object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                { return sslPolicyErrors == SslPolicyErrors.None; };

            client.Send(mail);

            MailText.text = string.Format("Security Key was just sent to your registered e-mail {0}", toEmail);
            MessagePanel.gameObject.SetActive(true);
        }
        catch(Exception ex)
        {
            MailText.text = string.Format("Error while sending mail", toEmail);
            MessagePanel.gameObject.SetActive(true);
            Debug.Log(ex.Message);
        }
        finally
        {
            // Stops the loading indicator on both the success and the failure path.
            GamesparksManager.StopLoading();
        }
    }

    /// <summary>
    /// Prefills the username from "PlayerUsername" and falls back to empty when the key is missing
    /// or empty.
    /// </summary>
    void SetFormValueFromPrefs()
    {
        if (PlayerPrefs.HasKey("PlayerUsername"))
        {
            string prevUsername = PlayerPrefs.GetString("PlayerUsername");

            if (string.IsNullOrEmpty(prevUsername))
            {
                UsernameField.text = string.Empty;
                return;
            }
            UsernameField.text = prevUsername;
        }
        else
        {
            UsernameField.text = string.Empty;
        }
    }

    bool IsEmailValid(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        string EmailRegex = @"^[a-zA-Z][a-zA-Z0-9._-]*[@]{1}[a-zA-Z0-9-]+([.][a-zA-Z0-9-]+)*[.][a-zA-Z]{2,}$";

        if (email.Length < 5 || !Regex.IsMatch(email, EmailRegex))
        {
            return false;
        }

        return true;
    }
}
