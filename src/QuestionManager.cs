/*
 * Runs a timed quiz round: questions are added to a list, shown one at a time, timed each frame,
 * and marked either at once (single player) or by a delayed CheckAnswer call (venue mode). Update
 * advances Timer while the game is Playing or Waiting and loads the next question once
 * QuestionTime is reached. LoadNextQuestion resets the answer state, cancels every pending Invoke,
 * and then shows a question, a venue lobby or game over. CheckAnswer and SinglePlayerCheckAnswer
 * colour the buttons and update RightCount and WrongCount, and a right answer adds a score that
 * shrinks with answer time. InitializeQuiz replaces the list, so it must run before questions are
 * added, and the last list entry is held back as the swap question.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Facebook.Unity;
using GameSparks.Api;
using GameSparks.Core;
using GameSparks.Api.Messages;
using System.Collections;
using GameSparks.Api.Requests;

public class QuestionManager : Singleton<QuestionManager>
{
	public RectTransform BonusPanel;
	public RectTransform[] Buttons;

	public Sprite SPLogo;

	public Image CategoryImage;

	public RectTransform QuestionPanel;

	public Slider QuestionTimer;
	public Text QuestionText;
	public Text[] Options;
	public Text QuestionCountText;
	public Text AnswerTimeText;


	public Sprite RightImage;
	public Sprite WrongImage;
	public Sprite DefaultImage;
	public Sprite LockedImage;

	public RectTransform LobbyProfilePanel, LobbyBottomPanel;

	string userAnswer = string.Empty;

	/// <summary>
	/// Seconds a question stays up before Update loads the next one, and also the base of the score
	/// (QuestionTime - answer time) * TimeMultiplier, where the cast applies before the multiply:
	/// an answer at 5.4 s scores (int)11.6 * 3 = 33.
	/// </summary>
	float QuestionTime = 17f;
	int TimeMultiplier = 3;

	int currentQuestion = -1;
	/// <summary>
	/// Counts questions shown since the last venue lobby; when it equals showLobbyAfterNQues,
	/// LoadNextQuestion shows the lobby instead of a question and zeroes it.
	/// </summary>
	int lobbyQuesCounter = 0;
	string currentRightAnswer;
	float Timer;
	float AnswerTimer;
	int showLobbyAfterNQues = 3;

	List<Question> questionList;

	public bool AnswerLocked { get; private set; }

	int answerIndex = -1;

	public int RightCount { get; private set; }

	public int WrongCount { get; private set; }

	public float LobbyVal;

	/// <summary>
	/// 0 while no list exists, which makes lastQuesSubscript -2, so LoadNextQuestion goes straight
	/// to game over.
	/// </summary>
	int maxQues
	{
		get
		{
			return questionList == null ? 0 : questionList.Count;
		}
	}

	/// <summary>
	/// Index of the last question played, because the final list entry is kept for
	/// ShowSwapQuestion: with 11 questions, play covers indexes 0..9 and the counter reads "n/10".
	/// </summary>
	int lastQuesSubscript
	{
		get
		{
			return maxQues - 2;
		}
	}

	/// <summary>
	/// Moves the question clock forward. Crossing the end on question index 2, 5 or 8 calls
	/// GameManager.Restart instead of advancing.
	/// </summary>
	public void AddSecondsToTimer(double seconds)
	{
		Debug.Log("AddSecondsToTimer");
		Debug.Log("timer " + Timer + "seconds " + seconds);

		// Only a CheckAnswer still pending is run or moved: once it has run, or a single-player
		// answer was marked at once, the question is not checked again.
		bool checkPending = IsInvoking("CheckAnswer");

		// Adding time that runs past the question's end closes this question and carries the
		// remainder into the next ones through this method again, which moves the next
		// question's check too.
		if (Timer + (float)seconds >= QuestionTime)
		{
			// Seconds left in this question: with Timer 10 and seconds 12 this is 7, and the
			// recursive call applies the other 5 on top of the one-frame Timer that
			// LoadNextQuestion sets.
			float restOfTime = QuestionTime - Timer;

			if (currentQuestion == 2 || currentQuestion == 5 || currentQuestion == 8)
				GameManager.Instance.Restart();
			else
			{

				AnswerTimeText.text = string.Empty;


				Debug.Log("LoadNextQuestion AddSecondsToTimer");
				// Runs before LoadNextQuestion because that method's CancelInvoke would drop the
				// pending check, and the locked answer would never be marked.
				if (checkPending)
					CheckAnswer();
				LoadNextQuestion();
				AddSecondsToTimer((float)seconds - restOfTime);
			}
		}
		else if (checkPending)
		{
			CancelInvoke("CheckAnswer");
			Timer += (float)seconds;
			// The check is treated as due 15 s into the question: Timer 4 plus 3 seconds
			// reschedules it 8 s from now.
			Invoke("CheckAnswer", 15 - Timer);
		}
		else
			Timer += (float)seconds;
	}

	public void Update()
	{
		if (GameManager.GameState == GameState.Playing || GameManager.GameState == GameState.Waiting)
		{
			Timer += Time.deltaTime;

			// Loads the next question whether or not an answer was given.
			if (Timer >= QuestionTime)
			{
				AnswerTimeText.text = string.Empty;
				LoadNextQuestion();
			}
			UpdateTimer();
		}
	}

	void UpdateTimer()
	{
		// The slider fills against QuestionTime - 2 (15 s), the delay of the venue check, so a
		// Timer of 7.5 gives 50.
		QuestionTimer.value = 100 * (Timer / (QuestionTime - 2));
	}

	/// <summary>
	/// Clears counters, lifelines and score and starts an empty list; currentQuestion -1 makes the
	/// first ShowQuestion display index 0.
	/// </summary>
	public void InitializeQuiz()
	{
		AnswerTimer = 0f;

		currentQuestion = -1;
		answerIndex = -1;
		lobbyQuesCounter = 0;
		AnswerLocked = false;
		RightCount = WrongCount = 0;
		LifeLineManager.Instance.ResetFlags();

		questionList = new List<Question>();
		StatsManager.Instance.ResetScoreForNewGame();
		GameManager.Instance.UpdateScore();

		LobbyBottomPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// The first check uses TimeManager's delays, while later questions get the fixed 15 s set in
	/// LoadNextQuestion.
	/// </summary>
	public void ShowFirstQuestion()
	{
		CategoryManager.Instance.CategoryPanel.gameObject.SetActive(false);
		ShowQuestion();
		Debug.Log("showing first ques..." + currentQuestion);
		if (GameManager.GameMode == GameMode.Single )
			Invoke("CheckAnswer", TimeManager.ShowSingleAnswerInSeconds);
		else
			Invoke("CheckAnswer", TimeManager.ShowSessionAnswerInSeconds);
	}


	public void ResetButtons()
	{
		
		// Indexes 0-3 are set directly, so Buttons needs at least four entries.
		Buttons [0].GetComponent<Image>().sprite = DefaultImage;
		Buttons [1].GetComponent<Image>().sprite = DefaultImage;
		Buttons [2].GetComponent<Image>().sprite = DefaultImage;
		Buttons [3].GetComponent<Image>().sprite = DefaultImage;
		Buttons[0].GetComponent<Button>().interactable = true;
		Buttons[1].GetComponent<Button>().interactable = true;
		Buttons[2].GetComponent<Button>().interactable = true;
		Buttons[3].GetComponent<Button>().interactable = true;
	}


	/// <summary>
	/// Advances both counters, then fills the panel from questionList[currentQuestion]. Each
	/// question needs at least as many options as there are Options labels. The question's own
	/// sprite is preferred, and the category sprite is used until InitializeQuestionImage has
	/// loaded one.
	/// </summary>
	void ShowQuestion()
	{
		lobbyQuesCounter ++;
		currentQuestion++;
		QuestionCountText.text = string.Format ("{0}/{1}", currentQuestion + 1, maxQues - 1);
		Debug.Log ("currentQues value : " + currentQuestion);

		Question q = questionList [currentQuestion];
		QuestionText.text = q.QuestionText;

		for (int i = 0; i < Options.Length; i++)
		{
			Options [i].text = q.Options [i];
		}
		BonusPanel.gameObject.SetActive (q.IsBonus);

		if (q.QuestionSprite != null)
			CategoryImage.sprite = q.QuestionSprite;
		else
			CategoryImage.sprite = CategoryManager.Instance.GetSpriteForQuestion(q.Category);
		
		currentRightAnswer = q.Answer;
	}

	/// <summary>
	/// Resets the answer state first, then shows the venue lobby after every showLobbyAfterNQues
	/// questions, or shows the next question with its check 15 s later, or ends the game once
	/// currentQuestion has reached lastQuesSubscript.
	/// </summary>
	public void LoadNextQuestion()
	{
		AnswerLocked = false;

		ResetAnswerForNextQuestion();

		Timer = Time.deltaTime;

		GameManager.Instance.LobbyExitButton.gameObject.SetActive (true);

		var type = GameManager.GameMode;

		if (currentQuestion < lastQuesSubscript)
		{
			if (type == GameMode.Venue && GameManager.GameState != GameState.Lobby && lobbyQuesCounter == showLobbyAfterNQues)
			{
				lobbyQuesCounter = 0;

				GameManager.Instance.ShowSessionLobby();
			}
			else
			{
				ShowQuestion();

				Invoke("CheckAnswer", 15f);
			}
			// Hides the bottom lobby panel while the last playable question is up.
			LobbyBottomPanel.gameObject.SetActive (currentQuestion != lastQuesSubscript);
		}
		else
		{
			// no more questions left

			if (type == GameMode.Single)
				LobbyBottomPanel.gameObject.SetActive (false);

			LobbyProfilePanel.gameObject.SetActive(false);
			GameManager.Instance.ShowGameOver();
		}
	}

	void ResetAnswerForNextQuestion()
	{
		AnswerTimeText.text = string.Empty;

		SetAnswerTimer(0f);

		userAnswer = string.Empty;
		answerIndex = -1;
		// With no arguments this drops every pending call on this component, including CheckAnswer
		// and SinglePlayerNextQuestion, so nothing left over from the previous question fires on
		// the new one.
		CancelInvoke();
		ResetButtons ();
		GameManager.SetGameState(GameState.Playing);
		LifeLineManager.Instance.SetLifeLineUsed(false);

		AnswerLocked = false;
	}

	/// <summary>
	/// Same reset as for a new question, but it keeps pending Invokes, Timer and AnswerTimer, so
	/// the swapped question runs on the same clock and check.
	/// </summary>
	public void ResetAnswerForSwapQuestion()
	{
		AnswerTimeText.text = string.Empty;
		AnswerLocked = false;
		userAnswer = string.Empty;
		answerIndex = -1;
		ResetButtons ();
		GameManager.SetGameState(GameState.Playing);
		AnswerLocked = false;
		LifeLineManager.Instance.SetLifeLineUsed(false);
	}

	public void ResetList()
	{
		Debug.Log("List reset");
		questionList = new List<Question>();
	}

	public void NextQuestion()
	{
		GameManager.SetGameState(GameState.Playing);
		Timer = 0f;
		LoadNextQuestion();
	}

	/// <summary>
	/// Creates the list on demand; duplicate questions are not filtered.
	/// </summary>
	public void AddQuestion(Question question)
	{
		if (questionList == null)
		{
			questionList = new List<Question>();
		}
		questionList.Add(question);
		if (question.IsBonus)
		{
			Debug.Log("Bonus question answer is : "+ question.Answer);
		}
	}

	/// <summary>
	/// Case-insensitive match between option labels and the right answer: every matching button is
	/// marked right, and none is marked if no label matches.
	/// </summary>
	public void FindRightAnswer ()
	{
		for (int counter=0; counter<4; counter++) {
			if (string.Compare (Options [counter].text, currentRightAnswer, true) == 0) {
				Buttons [counter].GetComponent<Image>().sprite = RightImage;
			}
		}
	}

	/// <summary>
	/// Compares the stored userAnswer, not optionIndex, with the right answer. An empty userAnswer
	/// leaves WrongCount unchanged. In single mode it also schedules the next question after the
	/// answer display time.
	/// </summary>
	public bool SinglePlayerCheckAnswer(int optionIndex)
	{
		if (GameManager.GameMode == GameMode.Single)
			Invoke("SinglePlayerNextQuestion", TimeManager.ShowRightAnswerForSeconds);

		if (string.Compare (userAnswer, currentRightAnswer, true) == 0) {
			IncrementRightAnswerCount();
			Buttons[optionIndex].GetComponent<Image>().sprite = RightImage;
			return true;
		
		}
		else {
			if (!string.IsNullOrEmpty (userAnswer)) {
				WrongCount ++;
			} 
			FindRightAnswer();
			Buttons[optionIndex].GetComponent<Image>().sprite = WrongImage;
			return false;
		}
	}

	/// <summary>
	/// With no answer given, answerIndex stays -1, so only the right option is highlighted and
	/// WrongCount is unchanged. A right bonus answer raises the saved bonus total and grants a
	/// bonus lifeline, and from five bonus answers on it also unlocks the achievement.
	/// </summary>
	public void CheckAnswer()
	{
		AnswerLocked = true;

		if (GameManager.GameMode == GameMode.Single)
		{
			Invoke("SinglePlayerNextQuestion", TimeManager.ShowRightAnswerForSeconds);
		}

		if (string.Compare (userAnswer, currentRightAnswer, true) == 0) {
			Debug.Log("checking right answer with quest num" +currentQuestion );
			IncrementRightAnswerCount();
			Buttons[answerIndex].GetComponent<Image>().sprite = RightImage;
			RightAnswer();
			if (questionList [currentQuestion].IsBonus)
			{
				StatsManager.Instance.BonusQuestionsAnswered++;
				var count = StatsManager.Instance.BonusQuestionsAnswered;
				if (count >= 5)
					GooglePlayGamesManager.Instance.UnlockAchievement("YOUR_ACHIEVEMENT_ID");

				StatsManager.Instance.SaveBonusQuestionsAnsweredToGS();
				LifeLineManager.Instance.GiveBonusLifeLine();

			}

		}
		else {
			if (!string.IsNullOrEmpty (userAnswer)) {
				WrongCount ++;
			}
			FindRightAnswer();
			if (answerIndex>=0)
				Buttons[answerIndex].GetComponent<Image>().sprite = WrongImage;
			WrongAnswer();
		}
	}

	public void RightAnswer()
	{
		// AnswerTimer is the answer time recorded by SubmitAnswer in venue mode: 12.3 s gives
		// (int)4.7 * 3 = 12.
		StatsManager.Instance.AddRightAnswerScore((int)(QuestionTime - AnswerTimer) * TimeMultiplier);
		GameManager.Instance.UpdateScore();

		GameManager.SetGameState(GameState.Waiting);

		if (GameManager.GameMode == GameMode.Venue)
			SendQuestionScore();
	}

	public void WrongAnswer()
	{
		GameManager.SetGameState(GameState.Waiting);
		if (GameManager.GameMode == GameMode.Venue)
			SendQuestionScore();
	}

	int GetCurrentQuestion(float timePassed)
	{
		Debug.Log("Time passed: " + timePassed);
		if (timePassed > 0) {
			return -1;
		} else {
			return 0;
		}
	}

	public void SendQuestionScore()
	{
		if (GameManager.GameMode != GameMode.Venue)
			return;
		GamesparksManager.Instance.PostScoreToGS();
		GamesparksManager.Instance.PostVenueScoreToGS();
	}

	void SinglePlayerNextQuestion()
	{
		NextQuestion();
	}

	/// <summary>
	/// Shows the held-back final entry without moving currentQuestion, so GetCurrentQuestion and
	/// the bonus test in CheckAnswer still use the original index.
	/// </summary>
	public void ShowSwapQuestion()
	{
		Question q = questionList [maxQues - 1];
		QuestionText.text = q.QuestionText;

		for (int i = 0; i < Options.Length; i++)
		{
			Options [i].text = q.Options [i];
		}
		BonusPanel.gameObject.SetActive (q.IsBonus);

		if (q.QuestionSprite != null)
			CategoryImage.sprite = q.QuestionSprite;
		else
			CategoryImage.sprite = CategoryManager.Instance.GetSpriteForQuestion(q.Category);
		
		currentRightAnswer = q.Answer;
	}

	public void StopAll()
	{
		StopAllCoroutines ();
		CancelInvoke ();
	}


	/// <summary>
	/// Image loading starts for every question in the list, including ones added by earlier calls.
	/// </summary>
	public void SetQuestions(List<QuestionModel> questions)
	{
		foreach(var q in questions)
		{
			Question ques = new Question(q);
			AddQuestion(ques);
		}

		foreach (var ques in questionList)
		{
			StartCoroutine(InitializeQuestionImage(ques));
		}

	}

	/// <summary>
	/// When the request fails, the question keeps a null sprite and ShowQuestion falls back to the
	/// category sprite; the sprite pivot is the bottom-left corner.
	/// </summary>
	IEnumerator InitializeQuestionImage(Question ques)
	{
		string url = string.Format("{0}q{1}.png", "http://venue.quizhost.example/images/question/", ques.QuestionId);
		var imageRequest = new WWW(url);
		yield return imageRequest;
		Sprite img = null;
		if(string.IsNullOrEmpty(imageRequest.error) && imageRequest.isDone)
		{
			img = Sprite.Create(imageRequest.texture, new Rect(0, 0, imageRequest.texture.width, imageRequest.texture.height), new Vector2());
			ques.QuestionSprite = img;
		}
	}

	public void PlayFlipAnimation()
	{
		Animator animator = QuestionPanel.GetComponent<Animator>();
		animator.Play("Swap");
	}

	public Question GetCurrentQuestion()
	{
		if (questionList != null && questionList.Count > 0)
			return questionList[currentQuestion];
		else
			return null;
	}

	/// <summary>
	/// The state becomes Waiting even when an answer is already locked, but only the first
	/// submission per question is recorded.
	/// </summary>
	public void SubmitAnswer(int optionIndex)
	{
		GameManager.SetGameState(GameState.Waiting);
		if (!AnswerLocked) {
			AnswerTimeText.text = Utility.GetTimeInMinutesSeconds (Timer);
			AnswerLocked = true;
			userAnswer = Options [optionIndex].text;
			answerIndex = optionIndex;

			var type = GameManager.GameMode;

			// Venue answers are only locked here and marked later by CheckAnswer; single-player
			// answers are marked and scored at once, and the pending CheckAnswer is dropped.
			if (type == GameMode.Venue ) {
				AnswerTimer = Timer;
				Buttons [optionIndex].GetComponent<Image>().sprite = LockedImage;
			} else {
					CancelInvoke("CheckAnswer");
					if (SinglePlayerCheckAnswer(optionIndex))
					{
						Debug.Log("singleplayerchekanswer");
						// Scores from the live Timer, since AnswerTimer is set only for venue
						// answers.
						StatsManager.Instance.AddRightAnswerScore((int)(QuestionTime - Timer) * TimeMultiplier);
						GameManager.Instance.UpdateScore();
						GameManager.SetGameState(GameState.Waiting);
					}
			}
		}
	}

	public float GetAnswerTimer()
	{
		return AnswerTimer;
	}

	public void SetAnswerTimer(float time)
	{
		AnswerTimer = time;
	}

	void IncrementRightAnswerCount()
	{
		RightCount++;

		// "answer" is singular only when RightCount is 1.
		GameManager.Instance.AnsweredText.text = string.Format("{0} correct {1}", RightCount, RightCount > 1 ? "answers" : "answer");
	}
}
