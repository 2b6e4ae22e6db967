/*
 * Keeps the reward catalogue and shows one venue's rewards as clones of a prefab. AddPlayerRewards
 * creates allRewards, and AddPotentialRewards adds to it, drops redeemed entries, keeps one entry
 * per rewardId and starts GetRewardImages. GetRewardImages loads each sprite from the disk cache
 * or downloads and caches it. ShowRewards filters the catalogue by venue, clones and lays out one
 * item per reward, then copies each reward's data onto its clone and wires its button.
 * TryRedeemReward fills the shared RedeemPanel, and after the player confirms with a non-empty
 * server id it starts RedeemStars.
 */
using GameSparks.Api.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RewardsManager : Singleton<RewardsManager>
{
	public RectTransform RewardsParentPanel;
	/// <summary>
	/// Loaded from Resources in Start; CreateItems clones it.
	/// </summary>
	private RectTransform panelPrefab;

	public RectTransform ContentPanel;
	public RectTransform ItemsPanel;

	/// <summary>
	/// Full catalogue; venueRewards is the per-venue subset rebuilt on each ShowRewards.
	/// </summary>
	private List<RewardsUIModel> allRewards;

	private List<RewardsUIModel> venueRewards;
	/// <summary>
	/// Items[i] is the clone for venueRewards[i]; InitializeRewards relies on the shared index.
	/// </summary>
	private List<RectTransform> Items;

	private int stars;

	private List<VenuesResponse> venues;

	public RectTransform RedeemPanel;

	public Text VenueStarCount;

	public InputField ServerId;

	public RectTransform ServerIdPanel;

	void Start()
	{
		Items = new List<RectTransform>();
		// Copied once when the component starts.
		this.stars = StatsManager.Instance.AvailableStarCount;
		panelPrefab = Resources.Load<RectTransform>("Prefabs/Reward");
    }

	public void ShowRewards(RectTransform sender)
	{
		// The loading indicator started here is stopped in InitializeVenueRewards.
		GamesparksManager.StartLoading();
		PanelManager.Instance.ShowRewardsPanel();
		VenueStarsComponent column = sender.GetComponent<VenueStarsComponent>();
		// Must run before CreateItems, which reads venueRewards.
		this.InitializeVenueRewards(column.VenueId);
		VenueManager.Instance.SetVenueImages(column.VenueId);
		CreateItems();
    }

	public void CreateItems()
	{
		// Old clones are cleared before the early return, so a venue with no rewards shows an
		// empty panel.
		Utility.ClearPanel(ItemsPanel, Items);
		if (venueRewards == null || venueRewards.Count <= 0)
			return;
		
        for (var i = 0; i < venueRewards.Count; i++)
        {
            var clone = Instantiate(panelPrefab);
            Items.Add(clone);
            // Passing false keeps the clone's local layout instead of its world position.
            clone.SetParent(ItemsPanel.transform, false);
        }

        ItemsPanel.anchorMin = new Vector2(0, 0);
        // All of venueRewards share one venue id, so this keeps at most that venue.
        venues = VenueManager.Instance.GetAllVenues().Where(x => venueRewards.Any(y => y.venueId == x.venueId)).ToList();

		Utility.ArrangeItemsOnPanel(ContentPanel, ItemsPanel, Items, 2f, 1f);

		this.PopulateRewards();
    }

	private void InitializeVenueRewards(string venueId)
	{
		if (venueRewards == null)
			venueRewards = new List<RewardsUIModel>();
		// The same list is reused and emptied rather than replaced.
		venueRewards.Clear();

		// allRewards must already be filled by AddPlayerRewards.
		venueRewards.AddRange(allRewards.Where(x => x.venueId == venueId).ToList());
		VenueStarCount.text = StatsManager.Instance.GetStarCount(venueId).ToString();
		GamesparksManager.StopLoading();
	}

	private void PopulateRewards()
	{
		for (var i = 0; i < Items.Count; i++)
			this.InitializeRewards(i);
	}

	private void InitializeRewards(int i)
	{
		var reward = Items[i];
		var currentReward = this.venueRewards[i];
		var venueStars = StatsManager.Instance.GetVenueStarsByVenueId(currentReward.venueId);
		var venue = VenueManager.Instance.GetVenueById(currentReward.venueId);

		// The venue sprite is stored on the model so the redeem panel can show the venue logo.
		currentReward.VenueSprite = venue.sprite;
		reward.FindChild("RewardsImage").GetComponent<Image>().sprite = currentReward.RewardSprite;
		reward.FindChild("RedeemPanel/RewardDescription").GetComponent<Text>().text = currentReward.description;

		// Each clone carries its own RewardsUIModel; TryRedeemReward later reads the data copied
		// onto it here.
		RewardsUIModel model = reward.GetComponent<RewardsUIModel>();
		model.VenueSprite = currentReward.VenueSprite;
		model.RewardSprite = currentReward.RewardSprite;
		model.starsRequired = currentReward.starsRequired;
		model.rewardId = currentReward.rewardId;
		model.playerId = currentReward.playerId;
		model.venueId = currentReward.venueId;
		model.description = currentReward.description;
		model.starsRequired = currentReward.starsRequired;

		// The lambda captures this clone, so each button opens its own reward.
		reward.FindChild("RedeemPanel/RedeemButton").GetComponent<Button>().onClick.AddListener(() => this.TryRedeemReward(reward));
		reward.FindChild("RedeemPanel/Cost").GetComponent<Text>().text = $"{currentReward.starsRequired}";
        // Enabled only when the venue's available stars cover the cost: 5 available and cost 6
        // disables it.
        reward.FindChild("RedeemPanel/RedeemButton").GetComponent<Button>().interactable = venueStars.AvailableStars >= currentReward.starsRequired;
    }

	public IEnumerator GetRewardImages()
    {
        GamesparksManager.StartLoading();

		// One entry per rewardId, so each image is fetched or loaded once.
		var allValidRewards = allRewards.GroupBy(x => x.rewardId).Select(x => x.FirstOrDefault()).ToList();
        foreach (var reward in allValidRewards)
        {
            // On a cache hit the sprite goes to every entry with that id and the download is
            // skipped.
            if (FileManager.RewardImageExists(reward.rewardId))
            {
                var texture = FileManager.LoadRewardPNG(reward.rewardId);
                if (texture != null)
                {
                    var img = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
					allRewards.ForEach(x => {
						if (x.rewardId == reward.rewardId)
						{
							x.RewardSprite = img;
						}
					});
                    continue;
                }
            }

			var url = reward.imageUrl;
			WWW www = new WWW(url);
   
            // The coroutine pauses here until the request finishes.
            yield return www;

            if (www.isDone)
            {
                // On error the message is only logged and those entries get no sprite.
                if (string.IsNullOrEmpty(www.error))
                {
                    Texture2D texture = www.texture;
                    Sprite img = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0));
                    reward.RewardSprite = img;
                    var bytes = Utility.GetBytesFromTexture(texture);
                    // Saving the bytes lets the next run take the cache path above.
                    FileManager.SaveRewardImage(reward.rewardId, bytes);
                    allRewards.ForEach(x => {
                        if (x.rewardId == reward.rewardId)
                        {
                            x.RewardSprite = img;
                        }
                    });
                }
                else
                {
                    Debug.Log(www.error);
                }
            }
            // Disposed on each pass, after success or error.
            www.Dispose();
        }
        GamesparksManager.StopLoading();
    }

	public void TryRedeemReward(RectTransform prefabClone)
	{
		var currentReward = prefabClone.GetComponent<RewardsUIModel>();
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/VenueLogo").GetComponent<Image>().sprite = currentReward.VenueSprite;
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/RewardImage").GetComponent<Image>().sprite = currentReward.RewardSprite;	
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/Description").GetComponent<Text>().text = currentReward.description;	
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/CostPanel/Cost").GetComponent<Text>().text = currentReward.starsRequired.ToString();

		// Clearing first stops handlers from earlier rewards firing when the shared panel is
		// reused.
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/Redeem").GetComponent<Button>().onClick.RemoveAllListeners();
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/Redeem").GetComponent<Button>().onClick.AddListener(() => 
        {
			// Redeem is a two-step action: this hides the button and shows the server id field,
			// and Confirm does the request.
			RedeemPanel.Find("RedeemRewardPanel/WhitePanel/Redeem").gameObject.SetActive(false);
			ServerIdPanel.gameObject.SetActive(true);
		});

		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/ServerFieldPanel/Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
		RedeemPanel.Find("RedeemRewardPanel/WhitePanel/ServerFieldPanel/Confirm").GetComponent<Button>().onClick.AddListener(() =>
		{
			// Blank or whitespace-only input does nothing.
			var serverId = ServerId.text.Trim();
			if (String.IsNullOrEmpty(serverId))
				return;
			var request = new RedeemStarsRequest(currentReward.playerId, currentReward.venueId, currentReward.rewardId, serverId);
            StartCoroutine(RewardsPlatform.Instance.RedeemStars(request));
        });

		PanelManager.Instance.ShowRedeemPanel();
	}

    public void AddPlayerRewards(List<PlayerReward> playerRewards)
    {
        RedeemPanel.gameObject.SetActive(false);
        // Created here, so this must run before AddPotentialRewards, which adds to the list.
        if (allRewards == null)
            allRewards = new List<RewardsUIModel>();

        playerRewards.ForEach(x =>
        {
			var reward =  new RewardsUIModel
            {
                id = x.id,
                playerId = x.playerId,
                status = x.status,
                rewardId = x.rewardId,
                starsRequired = x.starsRequired,
                description = x.description,
                imageUrl = x.imageUrl,
                venueId = x.venueId,
                redeemCode = x.redeemCode,
                creationTime = x.creationTime,
                serverId = x.serverId,
                posRewardId = x.posRewardId,
                redeemTime = x.redeemTime
            };
            allRewards.Add(reward);
        });
    }

    public void AddPotentialRewards(List<PlayerReward> potentialRewards)
    {
        potentialRewards.ForEach(x =>
        {
            var reward = new RewardsUIModel
            {
                id = x.id,
                playerId = x.playerId,
                status = x.status,
                rewardId = x.rewardId,
                starsRequired = x.starsRequired,
                description = x.description,
                imageUrl = x.imageUrl,
                venueId = x.venueId,
                redeemCode = x.redeemCode,
                creationTime = x.creationTime,
                serverId = x.serverId,
                posRewardId = x.posRewardId,
                redeemTime = x.redeemTime,
                redeemLimit = x.redeemLimit
            };
            allRewards.Add(reward);
        });

        // Any entry with a redeem code is removed, whichever list it came from.
        allRewards.RemoveAll(x => !string.IsNullOrEmpty(x.redeemCode));
        // Keeps the first entry per rewardId; player rewards were added earlier, so they win over
        // a potential reward with the same id.
        allRewards = allRewards.GroupBy(x => x.rewardId).Select(x => x.FirstOrDefault()).ToList();

        // Images are fetched only after the catalogue is final.
        StartCoroutine(this.GetRewardImages());
    }

	public void StopAll()
	{
		// Stops GetRewardImages and any RedeemStars coroutine started on this component.
		StopAllCoroutines();
		CancelInvoke();
	}

    public void ShowPos()
    {
        Debug.Log($"{ItemsPanel.rect.position.x} {ItemsPanel.rect.position.y}  {ContentPanel.rect.position.x} {ContentPanel.rect.position.y}");
    }
}
