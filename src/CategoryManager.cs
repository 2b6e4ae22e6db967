/*
 * Lets the player vote for up to two categories in the lobby before a contest. FetchCategories
 * asks the server for a JSON array of category names and builds one CategoryButton record per
 * name. GetCategoryImages then fills each record's normal and selected sprites, from the local
 * cache or by download, and finally builds the button grid. CategoryClick records the chosen
 * indexes in SelectedCategories, sends each vote to the server and locks the other buttons once
 * the limit is reached; LoadPreviousSelectedCategories restores that state whenever the grid is
 * rebuilt. OnSessionFound, OnSessionNotFound and CloseCategoryVoting react to session state, and
 * GetSpriteForQuestion lets other code reuse a category's sprite.
 */
using Assets.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

    /// <summary>
    /// Serves both as a plain record created with new in FetchCategories and as the component on
    /// each instantiated prefab. InitializeButtons copies fields from the record to the component.
    /// Index is the record's position in categorySprites, and CategoryClick uses it to look the
    /// record up.
    /// </summary>
    public class CategoryButton : MonoBehaviour
    {
        public string Category { get; set; }
        public int Index { get; set; }
        public Sprite SelectedSprite { get; set; }
        public Sprite NormalSprite { get; set; }
        public bool IsLoaded { get; set; }
        public bool IsSelected { get; set; }

    }
    public class CategoryManager : Singleton<CategoryManager>
    {
        public RectTransform CategoryPanel;
        public RectTransform ButtonsPanel;

        /// <summary>
        /// Holds the records from the last fetch in server order. FetchCategories refills this list
        /// and ClearAll replaces it.
        /// </summary>
        private List<CategoryButton> categorySprites = null;
        public Text CatText;
        #region Selection Process
        /// <summary>
        /// Indexes of the categories already voted for. They outlive a rebuilt grid and are reset
        /// only by ClearSelectedCategories.
        /// </summary>
        private List<int> SelectedCategories = null;
        private const int maximumSelectedCategories = 2;
        #endregion
        private RectTransform categoryPrefab;
        List<RectTransform> categoryPrefabs = new List<RectTransform>();
        public RectTransform ItemsPanel;

        private bool isVotingClosed = false;
        /// <summary>
        /// Set once all category images have been processed; until then ShowCategories does
        /// nothing.
        /// </summary>
        private bool fetched = false;

        public RectTransform TimerPanel;

        public Text WaitText;

        public RectTransform SessionFound;
        public RectTransform SessionNotFound;
        // Use this for initialization
        void Start()
        {
            categorySprites = new List<CategoryButton>();
            categoryPrefab = Resources.Load<RectTransform>("Prefabs/CategoryPrefab");
            isVotingClosed = false;
            SetCategorySelectionText(maximumSelectedCategories);
            SelectedCategories = new List<int>();
        }

        private void InitializeButtons()
        {

            Utility.ClearPanel(ItemsPanel, categoryPrefabs);
            for (int i = 0; i < categorySprites.Count; i++)
            {
                RectTransform rt = Instantiate(categoryPrefab);
                categoryPrefabs.Add(rt);
                rt.SetParent(ItemsPanel.transform, false);
                CategoryButton categoryButton = rt.GetComponent<CategoryButton>();

                categoryButton.Category = categorySprites[i].Category;
                categoryButton.Index = categorySprites[i].Index;
                categoryButton.SelectedSprite = categorySprites[i].SelectedSprite;
                categoryButton.NormalSprite = categorySprites[i].NormalSprite;
                rt.GetComponent<Button>().onClick.AddListener(() => CategoryClick(rt));
                // IsSelected is not copied from the record, so the sprite chosen here is corrected
                // at the end by LoadPreviousSelectedCategories, which uses SelectedCategories
                // instead.
                rt.GetComponent<Image>().sprite = categoryButton.IsSelected ? rt.GetComponent<CategoryButton>().SelectedSprite : rt.GetComponent<CategoryButton>().NormalSprite;

            }
            ItemsPanel.anchorMin = new Vector2(0, 0);
            Utility.ArrangeItemsOnPanel(ButtonsPanel, ItemsPanel, categoryPrefabs, 2, 2, 0, 0);
            // Runs after all buttons exist, so the saved selections can restyle and lock them.
            LoadPreviousSelectedCategories();
            ButtonsPanel.gameObject.SetActive(true);
        }

        public IEnumerator FetchCategories()
        {
            WWWForm form = new WWWForm();
            form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
            form.AddField("Json", "Json");

            WWW wwwRequest = new WWW("http://game-server.example/category.php", form);
            yield return wwwRequest;
            // On a network error nothing is cleared, and fetched keeps its previous value.
            if (string.IsNullOrEmpty(wwwRequest.error) && wwwRequest.isDone)
            {
                categorySprites.Clear();
                // Reset before the images load, so ShowCategories cannot build buttons from
                // half-filled records.
                fetched = false;
                Debug.Log(wwwRequest.text);
                if (!string.IsNullOrEmpty(wwwRequest.text) && wwwRequest.isDone)
                {
                    // The response must be a JSON array of strings; for example ["Sports","Music"]
                    // gives records with Index 0 and 1.
                    string[] array = JsonMapper.ToObject<string[]>(wwwRequest.text);
                    for (int i = 0; i < array.Length; i++)
                    {
                        categorySprites.Add(new CategoryButton { Category = array[i], Index = i });
                    }
                    StartCoroutine(GetCategoryImages(categorySprites));
                }
            }
        }

        public IEnumerator GetCategoryImages(List<CategoryButton> categorySprites)
        {

            foreach (CategoryButton categorySprite in categorySprites)
            {
                // Each category needs two images, name.png and name_select.png. Each is read from
                // the FileManager cache if present; otherwise it is downloaded and saved there, so
                // later runs skip the download.
                if (!FileManager.CategoryImageExists(categorySprite.Category))
                {
                    string url = string.Format("{0}{1}.png", "http://game-server.example/images/category/", categorySprite.Category);
                    WWW www = new WWW(url);
                    yield return www;
                    // A failed download leaves this sprite null and is not retried during this
                    // pass.
                    if (string.IsNullOrEmpty(www.error) && www.isDone)
                    {
                        // Each read of www.texture decodes a new texture, so it is read once.
                        Texture2D tex = www.texture;
                        // The pivot (0,0) is the sprite's bottom-left corner.
                        Sprite crSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                        categorySprite.NormalSprite = crSprite;
                        byte[] textureBytes = Utility.GetBytesFromTexture(tex);
                        FileManager.SaveCategoryImage(categorySprite.Category, textureBytes);
                    }
                }
                else
                {
                    Texture2D tex = FileManager.LoadCategoryPNG(categorySprite.Category);
                    categorySprite.NormalSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));


                }
                if (!FileManager.CategoryImageExists(categorySprite.Category + "_select"))
                {
                    string url = string.Format("{0}{1}_select.png", "http://game-server.example/images/category/", categorySprite.Category);
                    WWW www = new WWW(url);
                    yield return www;
                    if (string.IsNullOrEmpty(www.error) && www.isDone)
                    {
                        // Each read of www.texture decodes a new texture, so it is read once.
                        Texture2D tex = www.texture;
                        Sprite crSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                        categorySprite.SelectedSprite = crSprite;
                        byte[] textureBytes = Utility.GetBytesFromTexture(tex);
                        FileManager.SaveCategoryImage(categorySprite.Category + "_select", textureBytes);
                    }
                }
                else
                {
                    Texture2D tex = FileManager.LoadCategoryPNG(categorySprite.Category + "_select");
                    categorySprite.SelectedSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));


                }

            }
            // Reached only after every record has been processed, because each download yields
            // inside the loop.
            fetched = true;
            InitializeButtons();
        }

        /// <summary>
        /// Returns Int32.MaxValue for null or empty input, so any real element compares smaller.
        /// </summary>
        private int GetSmallestValue(int[] array)
        {
            if (array != null && array.Length > 0)
            {
                return array.Min();
            }
            return Int32.MaxValue;
        }

        public void ClearAll()
        {
            CatText.text = string.Empty;
            // Only the records and buttons are dropped; fetched and SelectedCategories keep their
            // values.
            categorySprites = new List<CategoryButton>();
            Utility.ClearPanel(ItemsPanel, categoryPrefabs);
            ButtonsPanel.gameObject.SetActive(false);


        }

        public void ClearSelectedCategories()
        {
            // Buttons are not restyled here; their sprites change on the next
            // LoadPreviousSelectedCategories call.
            SelectedCategories = new List<int>();
        }

        public void CategoryClick(RectTransform sender)
        {
            if (sender == null)
            {
                return;
            }

            int index = sender.GetComponent<CategoryButton>().Index;
            // Clicks on a category already in SelectedCategories, or on any category after voting
            // closes, are ignored, so an index is sent only once while it stays in the list.
            if (SelectedCategories.Any(x => x == index) || isVotingClosed)
                return;
            if (SelectedCategories.Count < maximumSelectedCategories && SelectedCategories != null)
            {
                SelectedCategories.Add(index);
                // With the limit of 2, after the first pick the text reads "Select 1 more
                // category!".
                SetCategorySelectionText(maximumSelectedCategories - SelectedCategories.Count);
                // Index is used as the position in categorySprites, as assigned in
                // FetchCategories.
                StartCoroutine(SendCategory(categorySprites[index].Category.Trim()));
                categorySprites[index].IsSelected = true;
                sender.GetComponent<Image>().sprite = sender.GetComponent<CategoryButton>().SelectedSprite;
                sender.GetComponent<CategoryButton>().IsSelected = true;
                // On the second pick every unselected button is made non-interactable, and only
                // the chosen ones stay enabled.
                if (SelectedCategories.Count == maximumSelectedCategories)
                {
                    categoryPrefabs.ForEach(x =>
                    {
                        x.GetComponent<Button>().interactable = SelectedCategories.Contains(x.GetComponent<CategoryButton>().Index);
                    });
                }
            }
            else
            {
                // Reached only when the limit is already met; passing 0 clears the prompt.
                SetCategorySelectionText(0);
            }
        }

        public void LoadPreviousSelectedCategories()
        {
            // With a full selection the grid is both restyled and locked; with fewer picks only
            // the sprites are set.
            if (SelectedCategories != null && SelectedCategories.Count == maximumSelectedCategories)
            {
                categoryPrefabs.ForEach(x =>
                {
                    x.GetComponent<Button>().interactable = SelectedCategories.Contains(x.GetComponent<CategoryButton>().Index);
                    x.GetComponent<Image>().sprite = SelectedCategories.Contains(x.GetComponent<CategoryButton>().Index) ? x.GetComponent<CategoryButton>().SelectedSprite : x.GetComponent<CategoryButton>().NormalSprite;

                });
            }
            else if (SelectedCategories != null && SelectedCategories.Count >= 0)
            {
                categoryPrefabs.ForEach(x =>
                {
                    x.GetComponent<Image>().sprite = SelectedCategories.Contains(x.GetComponent<CategoryButton>().Index) ? x.GetComponent<CategoryButton>().SelectedSprite : x.GetComponent<CategoryButton>().NormalSprite;

                });

            }

            SetCategorySelectionText(maximumSelectedCategories - SelectedCategories.Count);

        }

        private IEnumerator SendCategory(string category)
        {
            WWWForm form = new WWWForm();
            form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
            // Reads the session ID from SessionManager.CurrentSession, so a session must be
            // current before any click.
            form.AddField("SessionID", SessionManager.CurrentSession.SessionId);
            form.AddField("Category", category.Trim());
            WWW request = new WWW("http://game-server.example/category.php", form);
            yield return request;
            if (string.IsNullOrEmpty(request.error))
            {
                Debug.Log(request.text);
            }
            else
            {
                // On failure the vote is not resent, but its index stays in SelectedCategories.
                GameManager.Instance.ShowInternetError();
                Debug.Log("Error in sending: " + request.error);
            }
        }

        public void ShowCategories()
        {
            if (fetched)
            {
                CategoryPanel.gameObject.SetActive(true);
                InitializeButtons();
            }
        }

        public void SetCategorySelectionText(int number = maximumSelectedCategories)
        {
            if (number > 0)
            {
                // For example, 2 gives "Select 2  categories!" with an empty word in between, and
                // 1 gives "Select 1 more category!".
                CatText.text = string.Format("Select {0} {1} {2}!", number, number == maximumSelectedCategories ? "" : "more", number == 1 ? "category" : "categories");
            }
            else
            {
                CatText.text = string.Empty;
            }
        }

        public void CloseCategoryVoting()
        {
            isVotingClosed = true;
            // From now on CategoryClick ignores clicks; buttons already selected keep their state.
            CatText.text = "Voting is now closed!";
        }

        public Sprite GetSpriteForQuestion(string category)
        {
            Sprite result = null;
            if (categorySprites != null && categorySprites.Count > 0)
            {
                // Matches names case-insensitively; if names repeat, the first record wins.
                CategoryButton match = categorySprites.FirstOrDefault(x => String.Compare(x.Category, category, true) == 0);
                // The records are made with new, so Unity would call them null: a plain reference check.
                if ((object)match != null)
                    result = match.NormalSprite;

            }

            // Returns null when there are no records, no name matches, or the matched record's
            // image failed to load.
            return result;
        }

        public void StopAll()
        {
            // Stops every coroutine on this object, including an image pass in progress; that pass
            // then never sets fetched.
            StopAllCoroutines();
            CancelInvoke();
        }

        public void OnSessionNotFound()
        {
            CatText.text = string.Empty;
            WaitText.text = "Unable to find a contest";
            // ClearAll empties the grid and hides the buttons panel before the not-found view is
            // shown.
            ClearAll();
            SessionNotFound.gameObject.SetActive(true);
            SessionFound.gameObject.SetActive(false);

            Debug.Log("No session found!");
        }

    public void OnSessionFound(Session session)
    {
        // TimeRemain above 60 picks the longer wait text. It is also required to enable the lobby
        // ad button, which additionally needs the GiveAdExperience pref to be something other than
        // 1.
        WaitText.text = session.TimeRemain > 60 ? "Next Contest Starts In" : "Trivia Starts In";
        Button adButton = GameManager.Instance.LobbyAdButton.GetComponent<Button>();
        adButton.interactable = (session.TimeRemain > 60 && PlayerPrefs.GetInt("GiveAdExperience") != 1);
        SetCategorySelectionText();
        // The buttons appear only if the image pass has completed.
        ShowCategories();
        SessionNotFound.gameObject.SetActive(false);
        SessionFound.gameObject.SetActive(true);
    }

    public void OnInternetError()
        {
            WaitText.text = "Error in connection";
            // Shares the not-found teardown: records and buttons are cleared and the not-found
            // view is shown.
            OnSessionNotFound();
        }
    }
