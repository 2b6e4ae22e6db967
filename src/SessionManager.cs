using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages general session methods
/// </summary>
public class SessionManager : Singleton<SessionManager>
{
    /// <summary>
    /// Current <see cref="Session"/> instance.
    /// </summary>
    public static Session CurrentSession { get; private set; }

    /// <summary>
    /// Current instance Id for the <see cref="CurrentSession"/>.
    /// </summary>
    public static string SessionId { get { return CurrentSession == null ? string.Empty : CurrentSession.SessionId; } }

    /// <summary>
    /// Container with the FieldScript component for the code field.
    /// </summary>
    public RectTransform ContestCode;

    /// <summary>
    /// Code input field for manual session fetching.
    /// </summary>
    private FieldScript codeField;

    /// <summary>
    /// The last session fetch and the session timer it started; a new venue search stops both before
    /// it fetches again.
    /// </summary>
    private Coroutine fetchRoutine, timerRoutine;

    /// <summary>
    /// Initializes the code field.
    /// </summary>
    public void Start()
    {
        this.codeField = this.ContestCode.GetComponent<FieldScript>();
        // The pattern allows exactly four uppercase letters or digits. Input is uppercased by
        // Customise, so lowercase entry still validates.
        this.codeField.Initialize("Contest Code", "^[0-9A-Z]{4}$", InputField.ContentType.Alphanumeric);
        this.codeField.Customise(string.Empty, ResultType.UPPERCASE);
    }
    
    /// <summary>
    /// Resets category selection and setups session.
    /// </summary>
    public void FindSession()
    {
        CategoryManager.Instance.ClearSelectedCategories();
        SetupSession();
    }

    /// <summary>
    /// Clears categories and stops all running coroutines.
    /// </summary>
    public void SetupSession()
    {
        //Clear all existing session data
        CategoryManager.Instance.ClearAll();

        //Stop all coroutines
        StopAllCoroutines();
        // The other managers' coroutines are stopped too. Their pending fetches and timers belong
        // to the previous session and would otherwise write into the new one.
        CategoryManager.Instance.StopAllCoroutines();
        QuestionManager.Instance.StopAllCoroutines();
        StatsManager.Instance.StopAllCoroutines();
        GameManager.Instance.StopAllCoroutines();

        // A player with zero or fewer passes cannot join. In that case the method returns with the
        // old session data already cleared and the panels left as they were.
        int numberOfPlays = StatsManager.Instance.GamePasses;

        string sessionCode = GetSessionCode();

        StopCoroutine("StartSessionTimer");

        // An invalid code makes GetSessionCode return an empty string. Nothing is fetched and no
        // panel changes.
        if ((string.IsNullOrEmpty(sessionCode)) || (0 >= numberOfPlays))
        {
            return;
        }
        
        // The wait panel is shown right away, before the fetch completes. On failure it is up to
        // CategoryManager's callbacks to move the player away from it.
        fetchRoutine = StartCoroutine(FetchSession());

        GameManager.Instance.StartPanel.gameObject.SetActive(false);
        GameManager.Instance.SetupPanel.gameObject.SetActive(false);
        VenueManager.Instance.VenueSelectPanel.gameObject.SetActive(false);
        GameManager.Instance.WaitPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Attempts to fetch <see cref="Session"/>. Uses the SessionId code to find it on the database.
    /// </summary>
    public IEnumerator FetchSession()
    {
        yield return FetchSession("http://venue.trivia-backend.example/fetchSession_1.php", "SessionId", GetSessionCode(),
            CategoryManager.Instance.OnInternetError, CategoryManager.Instance.OnSessionNotFound, null);
    }

    /// <summary>
    /// Attempts to fetch <see cref="Session"/> from a specified fetch url (that uses the <see cref="Session"/> object)
    /// with parameters to send, and do stuff based on success/fail.
    /// </summary>
    /// <param name="url">URL to fetch from.</param>
    /// <param name="parameterName">Name of the parameter to send.</param>
    /// <param name="parameterValue">Value of the parameter to send.</param>
    /// <param name="onInternetError">Called when internet error is encountered.</param>
    /// <param name="onSessionError">Called when fetched session is null.</param>
    /// <param name="onSuccess">Called when <see cref="Session"/> is sucessfully fetched.</param>
    private IEnumerator FetchSession(string url, string parameterName, string parameterValue, Action onInternetError, Action onSessionError, Action onSuccess = null)
    {
        //Get categories first
        StartCoroutine(CategoryManager.Instance.FetchCategories());

        //Store request start time for internet speed latency consideration
        float requestStartTime = Time.realtimeSinceStartup;

        //Form fields
        WWWForm form = new WWWForm();
        // The server identifies the player by Username alongside the code or venue ID. The "Json"
        // field asks for a JSON body, which SetSessionObject parses.
        form.AddField("Username", ProfileManager.Instance.Username);
        form.AddField(parameterName, parameterValue);
        form.AddField("Json", "Json");

        //Send request
        WWW www = new WWW(url, form);
        yield return www;

        if ((string.IsNullOrEmpty(www.error)) && (www.isDone))
        {
            // A request can succeed at the HTTP level and still be rejected by the server, which
            // reports a lookup failure as any body containing "error" in any case. An empty body
            // is also treated as session-not-found rather than as an internet error.
            if (!string.IsNullOrEmpty(www.text) && !www.text.Trim().ToLower().Contains("error"))
            {
                // The mode is set before the images are shown, because ShowImagesByMode reads
                // GameManager.GameMode.
                GameManager.SetGameMode(GameMode.Venue);
                ImageLoader.Instance.ShowImagesByMode(GameManager.GameMode);
                GameManager.SetGameState(GameState.CategorySelect);

                // Half the round trip is taken as the one-way delay, so the server's remaining
                // time is reduced by the time the response spent in transit. For example, a 0.8 s
                // request gives 0.4 s of latency, and a TimeRemain of 60 becomes a timer of 59.6.
                float latency = (Time.realtimeSinceStartup - requestStartTime) / 2;

                Debug.Log(www.text);
                SetSessionObject(www.text);

                //Update contest images according to the new venue
                VenueManager.Instance.SetVenueImages(CurrentSession.VenueID);

                Debug.Log("ShortName: " + CurrentSession.ShortName);
                ProfileManager.Instance.SaveVenueShortNameToGS(CurrentSession.ShortName);
                CategoryManager.Instance.OnSessionFound(CurrentSession);
                
                GameManager.Instance.SetTriviaNight(CurrentSession.IsTriviaNight);

                // The timer starts only after CurrentSession is set and the categories have been
                // handed over, so a fetch near the five-second mark sees the complete session.
                timerRoutine = StartCoroutine(StartSessionTimer(CurrentSession.TimeRemain - latency));

                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            else
            {
                onSessionError();
                Debug.LogWarning("onSessionError: " + www.text);
            }
        }
        else
        {
            onInternetError();
            Debug.LogWarning("onInternetError: " + www.text);
        }
    }

    /// <summary>
    /// Finds the active <see cref="Session"/> for a specified venue id.
    /// </summary>
    /// <param name="venueId">Venue ID.</param>
    /// <param name="onFailed">Method called when <see cref="Session"/> is not found for specified venue.</param>
    public void FindSessionByVenueId(string venueId, Action onFailed)
    {
        //Clear all existing session data
        CategoryManager.Instance.ClearAll();

        int numberOfPlays = StatsManager.Instance.GamePasses;

        if ((!string.IsNullOrEmpty(venueId)) && (0 < numberOfPlays))
        {
            // When searching by venue, the panels change only after a session is found. The same
            // onFailed handler covers both network and not-found failures.
            Action onSuccess = () =>
            {
                GameManager.Instance.StartPanel.gameObject.SetActive(false);
                GameManager.Instance.SetupPanel.gameObject.SetActive(false);
                VenueManager.Instance.VenueSelectPanel.gameObject.SetActive(false);
                GameManager.Instance.WaitPanel.gameObject.SetActive(true);
            };

            if (fetchRoutine != null) StopCoroutine(fetchRoutine);
            if (timerRoutine != null) StopCoroutine(timerRoutine);
            fetchRoutine = StartCoroutine(FetchSession("http://venue.trivia-backend.example/findSessionByVenue.php", "VenueID", venueId, onFailed, onFailed, onSuccess));
        }
        else
        {
            onFailed();
        }
    }

    /// <summary>
    /// Processes the moderator-set timer during session. Closes category voting and starts fetching questions
    /// when five seconds remain.
    /// </summary>
    /// <param name="timeRemaining">The time remaining from moderator's timer.</param>
    public IEnumerator StartSessionTimer(float timeRemaining)
    {
        //Timer has basically the same value as timeRemaining, but what we calculate is this time value
        float timer = timeRemaining;

        bool fetchCalled = false;

        while (timer > 0)
        {
            GameManager.Instance.WaitTime.text = Utility.GetTimeInMinutesSeconds(timer);
            // Time.deltaTime is used, so the countdown follows frame time and pauses or slows with
            // Time.timeScale. Only the starting value comes from the server.
            timer -= Time.deltaTime;

            // The fetchCalled flag keeps voting closure and the question fetch to a single run per
            // timer. If the timer starts at five seconds or less, both happen on the first frame.
            // The remaining time is passed on so the question fetch can schedule itself against
            // it.
            if ((timer <= 5f) && (!fetchCalled))
            {
                CategoryManager.Instance.CloseCategoryVoting();

                fetchCalled = true;

                GameManager.Instance.StartFetchQuestions(timer);
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Retrieves session code from field, and inherits the validation and output of FieldScript.
    /// </summary>
    /// <returns>Value if valid. Returns string.Empty if field is not valid.</returns>
    public string GetSessionCode()
    {
        // Validate is run on every read, so IsValid reflects the current text rather than the last
        // edit.
        codeField.Validate();

        if (codeField.IsValid)
        {
            return codeField.Value;
        }

        return string.Empty;
    }

    /// <summary>
    /// Creates a <see cref="Session"/> object from a string json.
    /// </summary>
    /// <param name="responseText">Response from the web request.</param>
    public void SetSessionObject(string responseText)
    {
        // This replaces the static CurrentSession that the timer and managers read. Its values are
        // used straight after the call without a null check.
        Session session = JsonMapper.ToObject<Session>(responseText);

        CurrentSession = session;
    }

    /// <summary>
    /// Resets the <see cref="CurrentSession"/> object.
    /// </summary>
    public void ResetSessionObject()
    {
        CurrentSession = null;
    }
}
