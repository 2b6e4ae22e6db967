/*
 * Builds a dropdown from named child objects: a value text, placeholder, input field, toggle and
 * mask buttons, a menu viewport holding an item panel, an error text, and asterisk and check
 * icons. Initialize(selectText, context) must run first, since it wires these children and sets
 * the placeholder text that Validate compares against. Initialize(list) then spawns one row per
 * value from a Resources prefab. Choosing a row, by click or SelectValue, sets Value, fills the
 * input, validates, ticks only that row and hides the menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class NewDropDown : MonoBehaviour {

    RectTransform ParentObject;
    RectTransform DropDownField;
    public bool IsValid
    {
        get;
        private set;
    }
    public string Value
    {
        get;
        private set;
    }
    string defaultText;
    Color defaultColor;
    Color selectColor;
    Text error;
    RectTransform verifiedSprite;
    RectTransform requiredSprite;
    Text value;
    Text placeHolder;
    InputField input;
    Button ShowMenu;
    Button MaskPanel;
    /// <summary>
    /// Row template loaded from Resources; each row needs a Button plus children named Value and
    /// Tick.
    /// </summary>
    RectTransform prefab;
    RectTransform viewportPanel;
    RectTransform itemsPanel;
    /// <summary>
    /// items and valueList stay index-aligned: row i shows valueList[i], and ChangeValue relies on
    /// that.
    /// </summary>
    List<RectTransform> items;
    List<string> valueList;
    /// <summary>
    /// Gates both icons, so when false the asterisk and check stay hidden whatever IsRequired or
    /// validity say.
    /// </summary>
    public bool ShowFeedbackIcons;

    public bool IsRequired;
    /// <summary>
    /// Inserted into the error text, giving for example "Invalid Gender" for the context "Gender".
    /// </summary>
    string context;
    public void StartInitialize()
    {
        // Value starts as empty rather than null, because Validate trims it before testing.
        Value = string.Empty;
        items = new List<RectTransform>();
        // Both colours are the same dark grey; selected text is fully opaque and default text is
        // 128/255, about half transparent.
        selectColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 255f / 255f);
        defaultColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 128f / 255f);

        ParentObject = gameObject.GetComponent<RectTransform>();
        DropDownField = ParentObject.Find("DropDown").GetComponent<RectTransform>();
        value = DropDownField.Find("Value").GetComponent<Text>();
        placeHolder = DropDownField.Find("Placeholder").GetComponent<Text>();
        input = DropDownField.GetComponent<InputField>();
        viewportPanel = DropDownField.Find("MenuViewport").GetComponent<RectTransform>();
        viewportPanel.gameObject.SetActive(false);
        ShowMenu = DropDownField.Find("ShowMenuButton").GetComponent<Button>();
        MaskPanel = DropDownField.Find("MaskPanel").GetComponent<Button>();
        // Both the arrow button and the mask panel call StartShowing, so either one toggles the
        // menu open or shut.
        ShowMenu.onClick.AddListener(() => { StartShowing(); });
        MaskPanel.onClick.AddListener(() => { StartShowing(); });
        itemsPanel = viewportPanel.Find("Items").GetComponent<RectTransform>();
        prefab = Resources.Load<RectTransform>("Prefabs/DropdownItem");
        error = ParentObject.Find("ErrorField").GetComponent<Text>();
        requiredSprite = ParentObject.Find("Asterisk").GetComponent<RectTransform>();
        verifiedSprite = ParentObject.Find("Verified").GetComponent<RectTransform>();

        ShowRequiredAsterisk(IsRequired);
        
    }
    public void Initialize(string selectText, string context)
    {
        this.context = context;
        IsValid = false;
        StartInitialize();
        // The format call has no arguments, so the text comes back unchanged unless it contains
        // braces, which make it throw.
        defaultText = string.Format(selectText);
        placeHolder.text = defaultText;
    }

	#region Core functions

    /// <summary>
    /// The rows of an earlier call are removed first, so item indexes always match the values.
    /// </summary>
    public void Initialize(List<string> list)
    {
        // Removes the rows of an earlier list before building new ones.
        ClearPanel();
        // The caller's list is kept as is, not copied, so changing it afterwards changes what each
        // row index selects.
        valueList = list;

        for (int i = 0; i < valueList.Count; i++)
        {
            RectTransform item = Instantiate(prefab);
            item.Find("Value").GetComponent<Text>().text = valueList[i];
            item.Find("Tick").gameObject.SetActive(false);
            // item is declared inside the loop, so each listener captures its own row.
            item.GetComponent<Button>().onClick.AddListener(() => { ChangeValue(item); });
            items.Add(item);
            // Passing false keeps the prefab's local layout instead of its world position.
            item.SetParent(itemsPanel.transform, false);
        }

        ArrangeItemsOnPanel();

    }

    public void StartShowing()
    {
        SetError(string.Empty);
        // The viewport's active flag is the only record of whether the menu is open.
        if (!viewportPanel.gameObject.activeSelf)
        {
            // Collapses and resizes the rows to the current field size before the slide-out
            // starts.
            ArrangeItemsOnPanel();
            StartCoroutine(ShowMenuOptions());
        }
        else
        {
            StartCoroutine(HideMenuOptions());
        }

        Debug.Log(ParentObject.rect.height);
    }

    IEnumerator ShowMenuOptions()
    {
        float transitionTime = 0.5f;
        viewportPanel.gameObject.SetActive(true);

        float height = Mathf.Abs(DropDownField.rect.height);
        float width = Mathf.Abs(DropDownField.rect.width);

        float tempTime = 0;
       
        // per is clamped to 1, so a frame past 0.5 s still lands every row on its final spot.
        while(tempTime <= transitionTime)
        {
            yield return new WaitForEndOfFrame();
            tempTime += Time.deltaTime;
            for (int i = 0; i < items.Count; i++)
            {
                float per = (tempTime) / transitionTime;
                if (per > 1) per = 1f;
                // With a field height of 40, row 1 ends 1.5 × 40 = 60 below the origin, and at per
                // 0.5 it sits 30 below. Resetting to (0, 0) first keeps frames from accumulating
                // offsets.
                float oppPos = (i + 0.5f) * height * per;
                items[i].anchoredPosition = new Vector2(  0, 0);
                items[i].anchoredPosition = new Vector2(items[i].anchoredPosition.x + (width/2), items[i].anchoredPosition.y - oppPos);
            }
        }
    }

    IEnumerator HideMenuOptions()
    {
        // Waits one frame before collapsing the rows and hiding the viewport.
        yield return null;
        ArrangeItemsOnPanel();
        viewportPanel.gameObject.SetActive(false);
    }

    void ArrangeItemsOnPanel(int rowsInViewPort = 4)
    {
        // Drops rows destroyed elsewhere, which Unity's equality treats as null.
        items.RemoveAll(x => { return x == null; });
        float childScaledWidth = Mathf.Abs(DropDownField.rect.width);
        float childScaledHeight = Mathf.Abs(DropDownField.rect.height);

        // With 6 rows 40 high, the viewport is capped at 4 rows, giving 160, while the items panel
        // is sized 6 × 40 × 0.5 = 120.
        float viewportHeight = childScaledHeight * (items.Count >= rowsInViewPort ? rowsInViewPort : items.Count);
        float totalHeight = items.Count * childScaledHeight * 0.5f;

        itemsPanel.sizeDelta = new Vector2(0, totalHeight);
        viewportPanel.sizeDelta = new Vector2(0, viewportHeight);
        for (int i = 0; i < items.Count; i++)
        {
            items[i].sizeDelta = new Vector2(childScaledWidth, childScaledHeight);
            // Every row is stacked on the field's anchored position; ShowMenuOptions spreads them
            // out.
            items[i].anchoredPosition = new Vector2(DropDownField.anchoredPosition.x , DropDownField.anchoredPosition.y); ;
        }

        // Centres the viewport half its own height below the field's y position.
        viewportPanel.anchoredPosition = new Vector2(0, DropDownField.anchoredPosition.y - (viewportHeight / 2));
        itemsPanel.anchoredPosition = new Vector2(0, -(itemsPanel.rect.height / 2) - (childScaledHeight / 2 ));
    }
  
    void ClearPanel()
    {
        items = new List<RectTransform>();
        itemsPanel.offsetMin = itemsPanel.offsetMax = new Vector2(0, 0);
        int childCount = itemsPanel.childCount;
        List<GameObject> children = new List<GameObject>();
        // Children are collected first because DestroyImmediate detaches each one at once, which
        // would shift the GetChild indexes mid-loop.
        for (int nChild = 0; nChild < childCount; nChild++)
        {
            children.Add(itemsPanel.GetChild(nChild).gameObject);
        }

        for (int i = 0; i < childCount; i++)
        {
            MonoBehaviour.DestroyImmediate(children[i]);
        }
    }

    public void ChangeValue(RectTransform item)
    {
        // If the row is not found, index stays 0 and the first value is chosen.
        int index = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if(items[i] == item)
            { 
                index = i;
                break;
            }
        }

        string val = valueList[index];
        
        Value = val;
        input.text = val;
        Validate();
        // All ticks are cleared first, so only the chosen row shows one.
        items.ForEach(x => { x.Find("Tick").gameObject.SetActive(false); });
        items[index].Find("Tick").gameObject.SetActive(true);
        viewportPanel.gameObject.SetActive(false);
        
    }
	#endregion 
    public void Validate()
    {
        // Requires defaultText to be set. Value is valid when it is non-empty and differs from the
        // placeholder, ignoring case and outer spaces; " select gender " against "Select Gender"
        // is invalid.
        IsValid = string.Compare(Value.Trim(),defaultText.Trim(),true) != 0 && !string.IsNullOrEmpty(Value);
        value.color = IsValid ? selectColor : defaultColor;

        ShowRequiredAsterisk(!IsValid && IsRequired);

        ShowCheckMark(IsValid && !string.IsNullOrEmpty(Value));

        SetError((IsValid ? string.Empty : string.Format("Invalid {0}", context)));
    }
  
    public void SelectValue(string val)
    {
        // Returns before valueList is read when no rows exist.
        if (items == null || items.Count <= 0) return;
        int index = 0;
        // A value with no case-insensitive match leaves index 0, so the first row is selected.
        for (int i = 0; i < valueList.Count; i++)
        {
            if (string.Compare(valueList[i], val, true) == 0)
            {
                index = i;
                break;
            }
        }


        if (items[index] != null)
        {
            ChangeValue(items[index]);
        }
    }


    /// <summary>
    /// Only the error text is cleared; Value, the input text and the ticks keep their state.
    /// </summary>
    public void ClearValue()
    {
        SetError(string.Empty);
    }	
    


    public void SetError(string message = "")
    {
        error.text = message;
    }

    void ShowRequiredAsterisk(bool show)
    {
        requiredSprite.gameObject.SetActive(ShowFeedbackIcons && show);
    }

    void ShowCheckMark(bool show)
    {
        verifiedSprite.gameObject.SetActive(ShowFeedbackIcons && show);
    }
}
