/*
 * Builds the venue stars list. CreateItems takes the player's per-venue star records, drops those
 * for venues VenueManager has not loaded, instantiates one prefab row per record and lays them
 * out. Each row then gets a VenueStarsComponent, a count, an image and a click handler. Rows and
 * records are matched by index, so Items and venueStars must keep the same order and length.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

public class VenueStarsManager : Singleton<VenueStarsManager>
{
    public RectTransform StarsParentPanel;
    RectTransform panelPrefab;
    public RectTransform ContentPanel;
    public RectTransform ItemsPanel;

    List<VenueStars> venueStars;
    List<RectTransform> Items;

    public void Start()
    {
        venueStars = new List<VenueStars>();
        Items = new List<RectTransform>();
        // The row prefab is loaded from Resources once; CreateItems must not run before Start has
        // set it.
        panelPrefab = Resources.Load<RectTransform>("Prefabs/VenueStarsPanel");
    }

    public void ShowVenueStars() {
        PanelManager.Instance.ShowStarsPanel();
        CreateItems();
    }

    public void CreateItems()
    {
        venueStars = StatsManager.Instance.VenueStars;
        // A record survives only if its venue id is among the loaded venues, so with no venues
        // loaded every record is removed.
        venueStars.RemoveAll(
            x => VenueManager.Instance.GetAllVenues().All(
                                                          y =>
                                                          y.venueId != x.VenueId));

        // Rows from the previous call are handed to Utility.ClearPanel before new ones are added.
        Utility.ClearPanel(ItemsPanel, Items);
        for (var i = 0; i < venueStars.Count; i++)
        {
            var obj = Instantiate(panelPrefab);
            Items.Add(obj);
            obj.SetParent(ItemsPanel.transform, false);
        }

        ItemsPanel.anchorMin = new Vector2(0, 0);
        ArrangeItems();
    }

    void ArrangeItems() {
        Utility.ArrangeItemsOnPanel(ContentPanel, ItemsPanel, Items, 2f, 1, 0f, 0f);
        PopulateStarsInfo();
    }

    void PopulateStarsInfo()
    {
        for(var i = 0; i < Items.Count; i++)
        {
            InitializeVenueData(i);
        }
    }

    void InitializeVenueData(int i)
    {
        var venue = Items[i];
        var venueStar = venueStars[i];
        venue.gameObject.AddComponent(typeof(VenueStarsComponent));
        var starsComponent = venue.gameObject.GetComponent<VenueStarsComponent>();
        starsComponent.Count = venueStar.AvailableStars;
        starsComponent.VenueId = venueStar.VenueId;
        starsComponent.Venue = venueStar.Venue;
        starsComponent.Description = venueStar.Description;
        // A venue whose reward registration is complete opens its rewards on click; any other
        // opens the reward registration panel for that venue id.
        if (RewardsPlatform.Instance.IsRewardRegComplete(venueStar.VenueId))
        {
            venue.Find("Static").GetComponent<Button>().onClick.AddListener(
                () => RewardsManager.Instance.ShowRewards(venue));
        }
        else
        {
            venue.Find("Static").GetComponent<Button>().onClick.AddListener(() =>
                PanelManager.Instance.ShowRewardsRegisterPanel(venueStar.VenueId, true));
        }
        venue.FindChild("Count").GetComponent<Text>().text = venueStar.AvailableStars.ToString();
        // The image is whatever sprite the venue has at this moment, which may still be unset if
        // its download has not finished.
        venue.FindChild("VenueImage").GetComponent<Image>().sprite =
            VenueManager.Instance.GetAllVenues().FirstOrDefault(x => x.venueId == venueStar.VenueId).sprite;
    }

    void ClearVenueStars()
    {
        Items.Clear();
        // Destroy takes effect at frame end, so childCount stays fixed while the loop runs.
        for (var i =0; i< ItemsPanel.childCount; i++)
        {
            Destroy(ItemsPanel.GetChild(i).gameObject);
        }
    }

    public void StopAll()
    {
        StopAllCoroutines();
        CancelInvoke();
    }

    public void ShowPos()
    {
        Debug.Log(ItemsPanel.rect.position.x + " " + ItemsPanel.rect.position.y + "  " + ContentPanel.rect.position.x + " " + ContentPanel.rect.position.y);
    }
}
