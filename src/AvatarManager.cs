/*
 * Builds a grid of avatar buttons from sprites loaded from Resources and tracks which one the
 * player taps. On submit it copies that sprite into the registration form and stores its index in
 * PlayerPrefs under "PlayerAvatar". Start loads the prefab and the sprites before CreateItems
 * runs, because the items are built from the sprites list. Sprites 4 to 7 are placed after all the
 * others in the grid, so SetAvatar translates a grid position back to a sprite index.
 * currentAvatar starts at -1 for no choice and is shared by SubmitAvatar, IsAvatarValid and
 * GetAvatarID.
 */
using Assets.Scripts;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class AvatarManager : Singleton<AvatarManager>
{
    public RectTransform RegisterPanel;
    public RectTransform AvatarPanel;

    public RectTransform Scrollable;
    public RectTransform AvatarItemsPanel;

    private List<RectTransform> Items;

    private List<Sprite> sprites = null;
    private Sprite defaultSprite = null;

    public Text AvatarError;
    public Text SelectAvatarText;

    public Image AvatarImage;
    public Image PlayerAvatar;

    private RectTransform avatarPrefab;

    /// <summary>
    /// Holds the sprite index of the chosen avatar, not its grid position; -1 means nothing has
    /// been chosen yet.
    /// </summary>
    public int currentAvatar = -1;

    public Color ColorInactive;
    public Color ColorActive;
    // Use this for initialization
    void Start()
    {
        currentAvatar = -1;
        avatarPrefab = Resources.Load<RectTransform>("Prefabs/AvatarPrefab");
        // Loads sprites Avatar0 through Avatar35. The second loop in CreateItems reads sprites 4
        // to 7 directly, so the count must be at least 8.
        LoadAvatarSprites(36);
        CreateItems();
    }
    void LoadAvatarSprites(int count)
    {
        sprites = new List<Sprite>();
        defaultSprite = Resources.Load<Sprite>(string.Format("Avatars/DefaultAvatar2", count));
        for (int i = 0; i < count; i++)
        {
            sprites.Add(Resources.Load<Sprite>(string.Format("Avatars/Avatar{0}", i)));
        }
    }
    public void CreateItems()
    {
        if (AvatarItemsPanel == null)
            return;

        Items = new List<RectTransform>();

        Utility.ClearPanel(AvatarItemsPanel, Items);
        for (int i = 0; i < sprites.Count; i++)
        {
            // Sprites 4 to 7 are skipped here and appended by the next loop, so they become the
            // last four grid items.
            if (i >= 4 && i <= 7)
                continue;
            RectTransform rt = Instantiate(avatarPrefab);
            rt.Find("AvatarButton").GetComponent<Image>().sprite = sprites[i];
            // rt is declared inside the loop body, so each listener captures its own item and
            // passes that item to SetAvatar.
            rt.Find("AvatarButton").GetComponent<Button>().onClick.AddListener(() => SetAvatar(rt));
            rt.Find("AvatarButton/RingImage").GetComponent<Image>().gameObject.SetActive(false);
            Items.Add(rt);
            rt.SetParent(AvatarItemsPanel.transform, false);
        }
        for (int i = 4; i < 8; i++)
        {
            RectTransform rt = Instantiate(avatarPrefab);
            rt.Find("AvatarButton").GetComponent<Image>().sprite = sprites[i];
            rt.Find("AvatarButton").GetComponent<Button>().onClick.AddListener(() => SetAvatar(rt));
            rt.Find("AvatarButton/RingImage").GetComponent<Image>().gameObject.SetActive(false);
            Items.Add(rt);
            rt.SetParent(AvatarItemsPanel.transform, false);
        }
        AvatarItemsPanel.anchorMin = new Vector2(0, 0);
        Utility.ArrangeItemsOnPanel(Scrollable, AvatarItemsPanel, Items, 2.5f, 2, 0, 0);
    }

    public void SetAvatar(RectTransform rt)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            // Every ring is hidden first, so after the loop only the tapped item shows one.
            Items[i].Find("AvatarButton/RingImage").GetComponent<Image>().gameObject.SetActive(false);
            int tagId = i;
            if (Items[i] == rt)
            {
                // Undoes the reordering from CreateItems. With 36 sprites, positions 4 to 31 hold
                // sprites 8 to 35, so position 4 becomes 8. Positions 32 to 35 hold sprites 4 to
                // 7, so 32 minus 28 gives 4. Positions 0 to 3 keep their value.
                if (tagId >= 4 && tagId < (sprites.Count - 4))
                    tagId += 4;
                else if (tagId >= (sprites.Count - 4))
                    tagId -= (sprites.Count - 8);
                currentAvatar = tagId;
                Debug.Log("Avatar index : " + tagId);
            }
        }
        rt.Find("AvatarButton/RingImage").GetComponent<Image>().gameObject.SetActive(true);
    }

    public void SubmitAvatar()
    {
        // Without a choice the panels stay as they are, and the preview reverts to the default
        // sprite with the inactive tint.
        if (currentAvatar != -1)
        {
            SelectAvatarText.enabled = false;
            AvatarImage.sprite = sprites[currentAvatar];
            AvatarImage.color = ColorActive;
            AvatarImage.preserveAspect = true;
            PlayerPrefs.SetInt("PlayerAvatar", currentAvatar);
            RegisterPanel.gameObject.SetActive(true);
            AvatarPanel.gameObject.SetActive(false);
            AvatarError.text = string.Empty;
        }
        else
        {
            AvatarImage.sprite = defaultSprite;
            AvatarImage.color = ColorInactive;

        }
    }

    public void ClearAvatarImage()
    {
        if (defaultSprite != null)
        {
            AvatarImage.sprite = defaultSprite;
            // Resets the preview to the default sprite with a partially transparent white tint and
            // shows the prompt again; currentAvatar is left unchanged.
            AvatarImage.color = new Color(1f, 1f, 1f, 0.22745098f);
        }
        SelectAvatarText.enabled = true;
    }

    public bool IsAvatarValid()
    {
        if (currentAvatar == -1)
            return false;
        return true;
    }

    public int GetAvatarID()
    {
        return currentAvatar;
    }

    public Image GetAvatarImage()
    {
        return PlayerAvatar;
    }

    public void ShowAvatarPanel()
    {
        // If a RegisterPlayer exists in the scene, its avatar button is re-enabled before the
        // panels are swapped.
        var registerPlayer = FindObjectOfType<RegisterPlayer>();
        if (registerPlayer != null)
        {
            registerPlayer.AvatarButton.interactable = true;
        }

        RegisterPanel.gameObject.SetActive(false);
        AvatarPanel.gameObject.SetActive(true);
    }
}
