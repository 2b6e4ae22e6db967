/*
 * Tracks which UI panel is current and switches panels by toggling their GameObjects active.
 * Return navigation uses two mechanisms. Most Show methods push a return target onto the
 * BackPanels stack, and BackFromCurrentPanel, BackFromStartPanel and BackFromSessionSetupPanel pop
 * it. Overlays such as the exit dialogs and the share selector save and restore the single
 * BackPanel slot instead, leaving the underlying panel active. Update maps the Escape key to one
 * of these paths depending on CurrentPanel and on whether a game is running.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using BadWordFilter;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Responses;

public class PanelManager : Singleton<PanelManager>
{ 
	public RectTransform StillPassesLoadingPanel;
    public RectTransform ShareSelectPanel;
    public RectTransform CurrentPanel;
	/// <summary>
	/// Single-slot return target for overlay panels; it is also written by several Show methods
	/// that push the stack, and any later overlay overwrites it.
	/// </summary>
	public RectTransform BackPanel;
    /// <summary>
    /// Stack of panels to return to, last entry on top. Show methods push through AddNewBackPanel
    /// and the BackFrom methods pop.
    /// </summary>
    List<RectTransform> BackPanels;
	public RectTransform MainMenuPanel;
	public RectTransform GamePanel;
	public RectTransform XPPanel;
	public RectTransform PurchasePanel;
	public RectTransform InfoChangePanel;
	public RectTransform FinalRegPanel;
	public RectTransform PassesNotifyPanel;
	public RectTransform SessionLBPanel;
	public RectTransform GlobalLBPanel;
	public RectTransform SinglePlayerGameOver;
	public RectTransform HomeOptionsPanel;
	public RectTransform HomeOptionDescPanel;
	public RectTransform [] DescPanels;
	public RectTransform StarsPanel;
	public RectTransform RewardsPanel;
	public RectTransform RedeemRewardPanel;
	public RectTransform RedeemCongratsPanel;
	public RectTransform StartPanel;
    public RectTransform ConnectPanel;
    public RectTransform SessionSetupPanel;
    public RectTransform ExitGamePanel;
	public RectTransform ExitAppPanel;
	public RectTransform WaitPanel;
	public EventSystem EventSystem;
	public Text EnergyPassMessage;
	public Button LiveSessionButton;
	public RectTransform LockPanel;
	public RectTransform ProductItems;
	public RectTransform ProductPanel;
	public RectTransform Howtoplaytemp;
    public RectTransform SharePanel;
    public Button Share;
	
    void Update()
    {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Debug.Log ("Current Panel: " + CurrentPanel);

			// Escape is ignored while the bonus ad panel or either exit dialog is open, so these
			// close only through their own buttons.
			if (CurrentPanel == GameManager.Instance.BonusAdPanel || CurrentPanel == ExitGamePanel || CurrentPanel == ExitAppPanel) {
                return;
            }

            // In a running game the back key asks for exit confirmation.
            if (GameManager.Instance.IsInGame())
            {
                ShowExitGamePanel();
                return;
            }

            // The connect, wait and session setup screens treat back as leaving the game and ask
            // for confirmation.
            if (CurrentPanel == ConnectPanel || CurrentPanel == WaitPanel || CurrentPanel == SessionSetupPanel)
            {
                ShowExitGamePanel();
                return;
            }

            if (CurrentPanel == HomeOptionsPanel)
            {
                HideAllOptionsAndDescription();
                return;
            }

            if (CurrentPanel == ShareSelectPanel)
            {
                HideShareSelectPanel();
                return;
            }

            if (CurrentPanel == MainMenuPanel)
            {
           			ShowExitAppPanel();	
                return;
            }

                // Any other panel returns to the panel on top of the BackPanels stack.
                BackFromCurrentPanel ();
                return;

        }

        if (Input.GetMouseButtonDown(0))
        {
            if (CurrentPanel == HomeOptionsPanel)
            {
                return;
            }
        }
	}

	public void RefreshVenueStars()
    {
        // The fetch runs as a coroutine owned by this component, so it stops if this GameObject is
        // deactivated.
        StartCoroutine(RewardsPlatform.Instance.GetStars(null));
	}

	public void ShowMain()
    {
        // CurrentPanel must be set here. The previous panel is hidden before the main menu becomes
        // current.
        CurrentPanel.gameObject.SetActive(false);

        CurrentPanel = MainMenuPanel;
		CurrentPanel.gameObject.SetActive(true);
		GameManager.SetGameState(GameState.PlayerInput);
	}
    public void ChangeStillLoadingPassesPanel(bool val)
    {
        StillPassesLoadingPanel.gameObject.SetActive(val);
    }

    public void Start()
    {
        // Start assigns a fresh list, so any entries AddNewBackPanel pushed before Start ran are
        // dropped.
        BackPanels = new List<RectTransform>();
		
	}

    public void ShowAchievementUI()
    {
        GooglePlayGamesManager.Instance.ShowAchievementUI();
    }



    public void ShowPurchasePanel()
    {
        // The main menu is not hidden here. The purchase panel opens over it and back returns to
        // it through the stack.
        PurchasePanel.gameObject.SetActive(true);
        CurrentPanel = PurchasePanel;
        BackPanel = MainMenuPanel;
        AddNewBackPanel(MainMenuPanel);

        var products = IAPProduct.GetStoreItems();

        var prefab = Resources.Load<RectTransform>("Prefabs/ProductRow");
        var products_list = new List<RectTransform>();

        Utility.ClearPanel(ProductItems, products_list);

        foreach(var i in products)
        {
            // The click listener captures this per-row local, so each button buys its own row's
            // product.
            var productId = i.PlatformSpecificId;
            
            var g = Instantiate(prefab);
            products_list.Add(g);
            g.SetParent(ProductItems.transform, false);
            Debug.Log("Product Type: " + i.Type.ToString());
            // The sprite is looked up by product Id under Resources/IAPSprites. A missing resource
            // gives a null sprite.
            g.Find("Product/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(string.Format("IAPSprites/{0}", i.Id));
            g.Find("Product/Description").GetComponent<Text>().text = i.Description;
            g.GetComponentInChildren<Button>().onClick.AddListener(() => { LORVEVIKPurchaser.Instance.BuyProductID(productId); });

            try
            {
                var product = LORVEVIKPurchaser.Instance.GetProductInfo(productId);
                // The price label falls back to "BUY" when the store has no product info, an empty
                // price string or an unavailable product. It also falls back when reading throws.
                if (product == null || string.IsNullOrEmpty(product.metadata.localizedPriceString) || !product.availableToPurchase)
                {
                    g.Find("Product/PurchaseButton/Price").GetComponent<Text>().text = "BUY";
                }
                else
                {
                    g.Find("Product/PurchaseButton/Price").GetComponent<Text>().text = product.metadata.localizedPriceString;
                }
            }
            catch (Exception)
            {
                g.Find("Product/PurchaseButton/Price").GetComponent<Text>().text = "BUY";
            }

        }
       
        

        ProductItems.anchorMin = new Vector2(0, 0);

        Utility.ArrangeItemsOnPanel(ProductPanel, ProductItems, products_list, 4f, 1f, 0f);
    }

	public void ShowInfoChangePanel()
    {
		InfoChangePanel.gameObject.SetActive (true);
		CurrentPanel = InfoChangePanel;
		// This relies on the AvatarManager being on child index 1 of the panel.
		InfoChangePanel.GetChild (1).GetComponent<AvatarManager> ().ClearAvatarImage ();
		GetComponent<UserInfoChangeRegister> ().ResetPanel ();
		BackPanel = MainMenuPanel;
		AddNewBackPanel (MainMenuPanel);
	}

    /// <summary>
    /// StartPanel is not activated and CurrentPanel is not changed here.
    /// GameManager.SetupVenueScreen does the rest, either directly or as the callback after looking
    /// up the active venue's session.
    /// </summary>
    public void ShowStartPanel()
    {
        BackPanel = MainMenuPanel;
        AddNewBackPanel(MainMenuPanel);
        if (LocationManager.Instance != null)
        {
            if(LocationManager.Instance.activeVenue != null)
            {
                SessionManager.Instance.FindSessionByVenueId(LocationManager.Instance.activeVenue.Vid, GameManager.Instance.SetupVenueScreen);
            }
            else
            {
                GameManager.Instance.SetupVenueScreen();
            }
        }
        else
        {
            GameManager.Instance.SetupVenueScreen();
        }
    }

	public void ShowSessionButton(bool showSessionButton)
	{
		// For example, with GamePasses 3 the text reads "You can play 3 live contests ". With 1 or
		// 0 it uses the singular "contest".
		this.EnergyPassMessage.text = showSessionButton? string.Format("You can play {0} live {1} ", StatsManager.Instance.GamePasses, StatsManager.Instance.GamePasses>1?"contests":"contest"):string.Format("You have run out of contest energy passes. Please wait for some time...");
		// The lock panel and the live session button are always in opposite states.
		this.LockPanel.gameObject.SetActive(!showSessionButton);
		this.LiveSessionButton.gameObject.SetActive(showSessionButton);
	}

	public void BackFromStartPanel()
    {
		// Last() throws on an empty list, so this requires at least one pushed entry, unlike
		// BackFromCurrentPanel, which uses LastOrDefault.
		RectTransform backPanel = BackPanels.Last ();
		BackPanels.RemoveAt (BackPanels.Count - 1);
		if (!backPanel.gameObject.activeSelf) {
			backPanel.gameObject.SetActive (true);
		}
		StartPanel.gameObject.SetActive (false);
		CurrentPanel = backPanel;
	}

    public void ShowSessionSetupPanel()
    {

        SessionSetupPanel.gameObject.SetActive(true);
        CurrentPanel = SessionSetupPanel;
    }

    public void BackFromSessionSetupPanel()
    {
        // This follows the same pop-then-show pattern as BackFromStartPanel and has the same
        // non-empty stack requirement.
        RectTransform backPanel = BackPanels.Last();
        BackPanels.RemoveAt(BackPanels.Count - 1);
        if (!backPanel.gameObject.activeSelf)
        {
            backPanel.gameObject.SetActive(true);
        }
        SessionSetupPanel.gameObject.SetActive(false);
        CurrentPanel = backPanel;
    }
    
    public void ShowShareSelectPanel()
    {
        // Uses the single BackPanel slot and not the stack. The panel underneath stays active, so
        // hiding only needs to restore CurrentPanel.
        BackPanel = CurrentPanel;
        CurrentPanel = ShareSelectPanel;
        ShareSelectPanel.gameObject.SetActive(true);
    }

    public void HideShareSelectPanel()
    {
        CurrentPanel = BackPanel;
        ShareSelectPanel.gameObject.SetActive(false);
    }
    public void ChangeForScreenshot(bool val)
    {
        HideShareSelectPanel();
    }

    /// <summary>
    /// From the game flow (false), this pushes XPPanel and registers for the current session's
    /// venue. From the rewards button (true), it shows venue stars if the player is already
    /// registered anywhere, and otherwise opens registration for the home venue.
    /// </summary>
    public void ShowFinalRegisterPanel(bool fromRewardsButton = false)
    {
        if (!fromRewardsButton)
        {
            AddNewBackPanel(XPPanel);
            BackPanel = XPPanel;
            // ShowRewardsRegisterPanel with backToStars false also pushes MainMenuPanel. The stack
            // ends [..., XPPanel, MainMenuPanel], so the first back goes to the main menu.
            ShowRewardsRegisterPanel(SessionManager.CurrentSession.VenueID, false);
            GameManager.SetGameState(GameState.PlayerInput);
        }
        else
        {
            if (RewardsPlatform.Instance.IsRegisteredSomewhere())
            {
                VenueStarsManager.Instance.ShowVenueStars();
            }
            else
            {
                ShowRewardsRegisterPanel(VenueManager.Instance.GetHomeVenue().venueId, false);
                GameManager.SetGameState(GameState.PlayerInput);
            }
        }
    }

	public void HideFinalRegisterPanel()
    {
		BackFromCurrentPanel ();
	}

	public void ShowConnectPanel()
    {
		StartPanel.gameObject.SetActive (false);
		ConnectPanel.gameObject.SetActive (true);
		CurrentPanel = ConnectPanel;
	}

	public void HideExitGamePanel()
    {
		// The underlying panel was never hidden, so restoring the slot and clearing it is enough
		// to return.
		CurrentPanel = BackPanel;
		BackPanel = null;
		ExitGamePanel.gameObject.SetActive (false);
	}
	
	public void HideExitAppPanel()
    {
		CurrentPanel = BackPanel;
		BackPanel = null;
		ExitAppPanel.gameObject.SetActive (false);
	}

	private void ShowExitAppPanel()
	{
		BackPanel = CurrentPanel;
		CurrentPanel = ExitAppPanel;
		ExitAppPanel.gameObject.SetActive (true);
	}

	public void ShowExitGamePanel()
    {
		BackPanel = CurrentPanel;
		CurrentPanel = ExitGamePanel;
		ExitGamePanel.gameObject.SetActive (true);
	}

	public void ExitGame()
    {
        // Outside a running game the confirmation does nothing. Inside one it returns to the start
        // flow.
        if (!GameManager.Instance.IsInGame()) {
            return;
        }
        ShowStartPanel ();
    }

    public void ShowAdPanel(bool afterGame)
    {
        //don't change state of the game here!
        Text adText = GameManager.Instance.BonusAdPanel.transform.FindChild("OuterPanel/InnerPanel/Message").GetComponent<Text>();

        if (adText != null)
        {
            // In GameOver the earned XP is calculated and awarded before display. For example, 40
            // tokens shows "40 XP Earned". Otherwise nothing is added and the current total is
            // shown.
            if (GameManager.GameState == GameState.GameOver)
            {
                var tokens = StatsManager.Instance.CalculateXP();
                StatsManager.Instance.UpdatePlayerExperience(tokens);
                adText.text = string.Format("<b>{0} XP Earned</b> \nWatch an Ad to Earn \nEXTRA 30 XP", tokens);
			}
			else 
			{
				StatsManager.Instance.UpdatePlayerExperience (0);
				adText.text = string.Format("<b>Current XP : {0}</b> \nWatch an Ad to Earn \nEXTRA 30 XP", StatsManager.Instance.ExperiencePoints);
			}
        }

        // The panel is shown and made current even when the message Text is missing.
        GameManager.Instance.BonusAdPanel.gameObject.SetActive(true);
		CurrentPanel = GameManager.Instance.BonusAdPanel;
        GameManager.Instance.SetAfterGameFlag(afterGame);
    }

    public void ShowAdPanelAgain(bool afterGame)
    {
		// GetInt returns 0 for a missing key, so the ad panel is shown until this flag is stored
		// as 1. After that, only the after-game path shows XP rewards directly.
		var gaveExperience = PlayerPrefs.GetInt("GiveAdExperience") == 1;	
		if (!gaveExperience) {

			// Unlike ShowAdPanel, the calculated XP is only displayed here and is not awarded.
			int tokens = StatsManager.Instance.CalculateXP();
			Text adText = GameManager.Instance.BonusAdPanel.transform.Find("OuterPanel/InnerPanel/Message").GetComponent<Text>();

			if (adText != null)
			{
				if (afterGame)
				{
						adText.text = string.Format("<b>{0} XP Earned</b> \n\nWatch an Ad to Earn \n\nEXTRA 30 XP", tokens);
				}
				else
				{
					adText.text = string.Format("<b>Current XP : {0}</b> \n\nWatch an Ad to Earn \n\nEXTRA 30 XP", StatsManager.Instance.ExperiencePoints);
				}
			}

			GameManager.Instance.BonusAdPanel.gameObject.SetActive (true);
			CurrentPanel = GameManager.Instance.BonusAdPanel;
			GameManager.Instance.SetAfterGameFlag (afterGame);
		}
		else
		{
			if (afterGame)
			{
				StatsManager.Instance.ShowXPRewards ();
			}
		}
		
    }

	public void ShowHomeOptionsPanel()
    {
        // The panel must be active before the Animator can play the slide animation.
        HomeOptionsPanel.gameObject.SetActive(true);
        
        var animator = HomeOptionsPanel.GetComponent<Animator>();

        CurrentPanel = HomeOptionsPanel;

		//start timer
		var originalTime = DateTime.Now;

		animator.Play("SlideOptions");

		//end timer
		var newTime = DateTime.Now;
		Debug.Log((newTime - originalTime).TotalSeconds);


    }

	public void HideAllOptionsAndDescription()
    {
		StartCoroutine (StartHiding ());
	}

	/// <summary>
	/// Descriptions are hidden and the slide-back animation is started while the panel is still
	/// active. The 0.7 second wait, in scaled time, gives the animation time to play before the
	/// panel is deactivated. ShowMain then hides CurrentPanel, which is still HomeOptionsPanel, and
	/// shows the main menu.
	/// </summary>
	IEnumerator StartHiding()
    {
        
        var options = HomeOptionsPanel.GetComponent<Animator>();

        foreach (var i in DescPanels)
        {
            i.gameObject.SetActive(false);
        }

        HomeOptionDescPanel.gameObject.SetActive(false);

        options.Play("SlideBackOptions");
       
        yield return new WaitForSeconds(0.7f);

        HomeOptionsPanel.gameObject.SetActive(false);
       

        ShowMain();
    }

    public void HideGlobalLB()
    {
		// This returns to the leaderboard matching GameMode. Any other mode leaves no panel shown.
		// CurrentPanel is not changed.
		GlobalLBPanel.gameObject.SetActive (false);
		//if in Active Game, then show the SessionLBPanel(which has the tournament)
		if (GameManager.GameMode == GameMode.Venue) {
			SessionLBPanel.gameObject.SetActive (true);
		} else if(GameManager.GameMode == GameMode.Single){
			SinglePlayerGameOver.gameObject.SetActive (true);
		}
    }

    public void ShowGlobalLB()
    {
        SessionLBPanel.gameObject.SetActive(false);
        SinglePlayerGameOver.gameObject.SetActive(false);
        GlobalLBPanel.gameObject.SetActive(true);
    }

    public void ShowStarsPanel()
    {
		AddNewBackPanel (MainMenuPanel);
		BackPanel = MainMenuPanel;
		StarsPanel.gameObject.SetActive (true);
		CurrentPanel = StarsPanel;
        
    }

    public void HideStarsPanel()
    {
		BackFromCurrentPanel ();
    }

    public void ShowGameOverScreen()
    {
        // Venue mode shows the session leaderboard and Single mode shows the single-player game
        // over panel. Other modes leave both unchanged.
        if (GameManager.GameMode == GameMode.Venue)
        {
            SessionLBPanel.gameObject.SetActive(true);
            SinglePlayerGameOver.gameObject.SetActive(false);
        }
        else if (GameManager.GameMode == GameMode.Single)
        {
            SessionLBPanel.gameObject.SetActive(false);
            SinglePlayerGameOver.gameObject.SetActive(true);
        }
    }

    public void ShowRewardsPanel()
    {
        RewardsPanel.gameObject.SetActive(true);
		CurrentPanel = RewardsPanel;
		// Rewards sits on top of the stars panel, so back from rewards returns to stars.
		BackPanel = StarsPanel;
		AddNewBackPanel (StarsPanel);
    }

    public void HideRewardsPanel()
    {
		BackFromCurrentPanel ();
    }

    public void ShowRedeemPanel()
    {
        RedeemRewardPanel.gameObject.SetActive(true);
    }

    public void HideRedeemPanel()
    {
        // Resets the inner state so the next open shows the Redeem button again, with the server
        // field and reward label hidden.
        RedeemRewardPanel.gameObject.SetActive(false);
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/ServerFieldPanel").gameObject.SetActive(false);
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/RewardLabel").gameObject.SetActive(false);
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/Redeem").gameObject.SetActive(true);
    }

    public void ShowRewardLabelPanel(string rewardPos = null)
    {
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/ServerFieldPanel").gameObject.SetActive(false);
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/Redeem").gameObject.SetActive(false);
        // A null rewardPos formats as empty, giving "Reward Id : ".
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/RewardLabel/RewardIdLabel").GetComponent<Text>().text = string.Format("Reward Id : {0}", rewardPos);
        RedeemRewardPanel.Find("RedeemRewardPanel/WhitePanel/RewardLabel").gameObject.SetActive(true);

    }

    public void ShowDescriptionPanel(int index)
    {
        HomeOptionDescPanel.gameObject.SetActive(true);
        foreach(var i in DescPanels)
        {
            i.gameObject.SetActive(false);
        }
        // index must be within DescPanels. An out-of-range value throws after all descriptions are
        // already hidden.
        DescPanels[index].gameObject.SetActive(true);
    }

    public void BackFromDescriptionPanel()
    {
        foreach (var i in DescPanels)
        {
            i.gameObject.SetActive(false);
        }

        HomeOptionDescPanel.gameObject.SetActive(false);
    }

    public void HideRedeemCongratsPanel()
    {
		GameManager.Instance.Restart ();
    }

    public void ShowRewardsRegisterPanel(string venueId, bool backToStars = false)
    {
        FinalRegPanel.gameObject.SetActive(true);
        CurrentPanel = FinalRegPanel;
        // GetVenueById must return a venue for venueId, or reading its description throws. The TOS
        // text is filled asynchronously by the coroutine.
        VenueManager.Instance.SetRegistrationVenue(venueId);

        Text venueName = FinalRegPanel.Find("TOS/InfoPanel/Parent/Panel/VenueTOS/VenueName").GetComponent<Text>();
        venueName.text = VenueManager.Instance.GetVenueById(venueId).description;
        
        Text TOS = FinalRegPanel.Find("TOS/InfoPanel/Parent/Panel/VenueTOS/Viewport/Panel/Content").GetComponent<Text>();

        StartCoroutine(RewardsPlatform.Instance.GetTOS(venueId, TOS));
        VenueManager.Instance.SetVenueImages(venueId);

        // The return target is the stars panel when backToStars is true, and the main menu
        // otherwise.
        if (backToStars)
        {
            BackPanel = StarsPanel;
            AddNewBackPanel(StarsPanel);
        }
        else
        {
            BackPanel = MainMenuPanel;
            AddNewBackPanel(MainMenuPanel);
        }
    }

	//Show how to Panel
	public void ShowHowtoplaytempPanel(){

		Howtoplaytemp.gameObject.SetActive(true);
	}


    private void AddNewBackPanel(RectTransform panel)
    {
        // Creates the list lazily in case a Show method runs before Start.
        if (BackPanels == null)
        {
            BackPanels = new List<RectTransform>();
        }

        BackPanels.Add(panel);
    }

    /// <summary>
    /// The current panel is always hidden first. With an empty stack, CurrentPanel keeps pointing
    /// at that hidden panel. For example, after ShowStarsPanel then ShowRewardsPanel the stack is
    /// [Main, Stars]. Back goes to Stars, then back again goes to Main.
    /// </summary>
    public void BackFromCurrentPanel()
    {
        var backPanel = BackPanels.LastOrDefault();
        CurrentPanel.gameObject.SetActive(false);
        if (backPanel != null)
        {
            if (!backPanel.gameObject.activeSelf)
            {
                backPanel.gameObject.SetActive(true);
            }
            CurrentPanel = backPanel;
            BackPanels.RemoveAt(BackPanels.Count - 1);
        }
    }
}
