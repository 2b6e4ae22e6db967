/*
 * Validates the username and password fields and hands them to GameSparks for login, restoring the
 * input panel with an error message when a connection fails or times out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoginManager : Singleton<LoginManager> {

	public FieldScript Username;
    public FieldScript Password;
    public RectTransform InputPanel;
    public RectTransform WaitPanel;

    private void Start()
    {
        this.Username.Initialize("Username", string.Empty, InputField.ContentType.Alphanumeric);
        this.Password.Initialize("Password", string.Empty, InputField.ContentType.Password);
        // Fields are initialized with their label and content type first, then cleared.
        this.Reset();
    }

    public void SubmitLogin()
    {
        GamesparksManager.StartLoading();
        if (this.IsValid())
        {
            this.InputPanel.gameObject.SetActive(false);

            LoginModel model = new LoginModel(Username.Value, Password.Value, false);
            this.SendLoginInfo(model);
        }
        // Loading stops right after the login call returns, and also when validation fails.
        GamesparksManager.StopLoading();
    }

    public bool IsValid()
    {
        // Both fields validate before the check so each shows its own error; a short-circuit &&
        // alone would skip the password when the username failed.
        this.Username.Validate();
        this.Password.Validate();
        return this.Username.IsValid && this.Password.IsValid;
    }

    void SendLoginInfo(LoginModel model)
    {
        GamesparksManager.Instance.LoginPlayer(model);
    }

    public void ShowRegisterationForm()
    {
        Loader.Instance.LoadRegisterPage();
    }

    /// <summary>
    /// After the given seconds, restores the input panel, hides the wait panel and shows a
    /// connection error on the password field.
    /// </summary>
    IEnumerator LoginTimeout(float time)
    {
        yield return new WaitForSeconds(time);
        StopCoroutine("SendLoginInfo");
        this.InputPanel.gameObject.SetActive(true);
        this.WaitPanel.gameObject.SetActive(false);
        GamesparksManager.StopLoading();
        Password.SetError("Error in connection!");
        yield break;
    }

    public void ShowConnectionError(string error)
    {
        this.InputPanel.gameObject.SetActive(true);
        this.WaitPanel.gameObject.SetActive(false);
        GamesparksManager.StopLoading();
        Password.SetError(error);
    }

    public void Reset()
    {
        this.Username.ClearValue();
        this.Password.ClearValue();
    }
}
