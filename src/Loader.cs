/*
 * Drives the login screen's panels: cached animators slide the login and registration panels in
 * and out, with coroutine delays letting one animation finish before the next panel moves.
 * CheckAutoLogin either logs in with saved credentials or shows the profile panel after a pause.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : Singleton<Loader>
{

	public RectTransform FBUsernameSelectorPanel;
    public RectTransform ProfilePanel;
    public RectTransform LoginPanel;
    public RectTransform RegisterPanel;
    public RectTransform ForgotPasswordPanel;
    public Text LoadingText;

    private Animator loginAnimator;
    private Animator registerAnimator;
    public RectTransform LoadingPanel;

    
	public void Start ()
	{
        // Start caches both animators, so the scroll methods need it to have run and both panels
        // assigned.
        this.registerAnimator = this.RegisterPanel.gameObject.GetComponent<Animator>();
        this.loginAnimator = this.LoginPanel.gameObject.GetComponent<Animator>();
	}

    public void ChangeLoginPanel(bool val)
    {
        this.LoginPanel.gameObject.SetActive(val);
    }


    public void CheckAutoLogin()
    {
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerUsername")) && !string.IsNullOrEmpty(PlayerPrefs.GetString("Password")))
        {
            // A stored password of "FB" ends here with neither a login nor the login panel.
            if (string.Equals(PlayerPrefs.GetString("Password"), "FB")) return;
            LoginModel model = new LoginModel(PlayerPrefs.GetString("PlayerUsername"),
                PlayerPrefs.GetString("Password"), false);
            GamesparksManager.Instance.LoginPlayer(model, true);
        }
        else
        {
            // Without saved credentials, the profile panel appears after 2.5 seconds.
            StartCoroutine(TimeManager.WaitAndExecute(2.5f, ShowLogin));
        }
    }

    public void ShowFBUsernameSelectorPanel(bool val)
    {
        FBUsernameSelectorPanel.gameObject.SetActive(val);
    }

    public void ShowLogin()
    {
        GamesparksManager.StopLoading();
        this.ProfilePanel.gameObject.SetActive(true);
    }

    public void LoadGameScene()
    {
        SceneManager.LoadScene("Game");
    }


    private void StartScrollAnim()
    {
        this.LoginScroll();
    }

    private void LoginScroll()
    {
        this.loginAnimator.Play("LoginScrollUp");
    }

    private void RegisterScroll()
    {
        ForgotPasswordPanel.gameObject.SetActive(false);
        Object.FindObjectOfType<RegisterPlayer>().Reset();
        this.registerAnimator.Play("RegisterScrollUp");
    }

    public void LoadRegisterPage()
    {
        this.loginAnimator.Play("LoginScrollOut");
        // The 0.5 second delay lets the login panel scroll out before the register form is reset
        // and scrolls up.
        StartCoroutine(TimeManager.WaitAndExecute(0.5f, RegisterScroll));
    }

    public void BackToLogin()
    {
        this.registerAnimator.Play("RegisterScrollDown");
        // After 0.2 seconds the login panel is reactivated, its fields cleared, and it scrolls
        // back in.
        StartCoroutine(TimeManager.WaitAndExecute(0.2f, LoginAnimIn));
    }

    private void LoginAnimIn()
    {
        this.LoginPanel.gameObject.SetActive(true);
        LoginManager.Instance.Reset();
        this.loginAnimator.Play("LoginScrollIn");
    }

    public void StartLoading()
    {
        // Both methods do nothing when no loading panel is assigned.
        if(LoadingPanel != null && LoadingPanel.gameObject != null)
        {
            LoadingPanel.gameObject.SetActive(true);
        }
    }

    public void StopLoading()
    {
        if (LoadingPanel != null && LoadingPanel.gameObject != null)
        {
            LoadingPanel.gameObject.SetActive(false);
        }
    }

    public void HideChangePasswordPanel()
    {
        ForgotPasswordPanel.gameObject.SetActive(false);
        LoginPanel.gameObject.SetActive(true);
        // The forgot-password fields are reset after the switch back to the login panel.
        ForgotPasswordHandler.Instance.ResetFields();
    }
}
