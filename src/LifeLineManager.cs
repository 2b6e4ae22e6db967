/*
 * Tracks the lifelines a player holds (at most three), draws them onto slot buttons and applies
 * their effects to the current question. The list is loaded from and saved as JSON in the
 * GameSparks profile, AddLifeLine and RemoveLifeLine also request a profile update, and
 * UpdateLifeLineUI redraws the slots after each change. The lifeLineUsed and swapUsed flags block
 * further use until ResetFlags or the setters clear them.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

class LifeLineManager : Singleton<LifeLineManager>
{
	public List<LifeLineCount> LifeLines { get; private set; }
	/// <summary>
	/// The first instance to wake claims this, and later ones leave it unchanged.
	/// </summary>
	public static LifeLineManager Instance{ get; private set; }

	
    /// <summary>
    /// Slot buttons in display order; there must be at least as many as held lifelines, since slot
    /// i draws lifeline i.
    /// </summary>
    public RectTransform[] LifelineButtons;
    private bool lifeLineUsed = false;
    private bool swapUsed = false;

    
    private Sprite LifeLine5050;
    private Sprite LifeLineSwap;
    private Sprite LifeLineDefault;

    void Awake()
    {
        if (LifeLineManager.Instance == null)
        {
            LifeLineManager.Instance = this;
        }
        LifeLine5050 = Resources.Load<Sprite>(@"LifeLines/LifeLine5050");
        LifeLineSwap = Resources.Load<Sprite>(@"LifeLines/LifeLineSwap");
        LifeLineDefault = Resources.Load<Sprite>(@"LifeLines/LifeLineDefault");
    }

    public void Initialize()
    {
        LoadLifeLinesFromGS();
    }

    public void ResetFlags()
    {
        this.swapUsed = false;
        this.lifeLineUsed = false;
    }

    public int? AddLifeLine(LifeLineType type)
    {
        if(LifeLines == null)
        {
            LifeLines = new List<LifeLineCount>();
        }
        // A fourth lifeline is dropped, but the profile update and redraw still run.
        if (LifeLines.Count < 3)
        {
        	LifeLines.Add(new LifeLineCount { LifeLine = type });
        }
        GamesparksManager.Instance.UpdateProfile();
        return UpdateLifeLineUI();
    }

    public void UseLifeLine(RectTransform sender)
    {
        // Ignored while the answer is locked or once a lifeline has been used; slots of type NONE
        // do nothing.
        if (QuestionManager.Instance.AnswerLocked || this.lifeLineUsed)
        {
            return;
        }
        LifeLineType type = sender.GetComponent<LifeLineButton>().LifeLine;
        switch (type)
        {
            case LifeLineType.L5050:
                this.Use5050LifeLine();
                break;
            case LifeLineType.LSWAP:
                this.UseSwapLifeLine();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the index of the last filled slot: -1 with none held, 2 with three held, and null
    /// before any list exists.
    /// </summary>
    public int? UpdateLifeLineUI()
    {
    	if(LifeLines == null) return null;
        var lifelines = LifeLines;
        int i = 0;
        // Held lifelines fill slots from the left at full opacity with their icon, so removing one
        // shifts later ones left.
        for (i = 0; i < lifelines.Count; i++)
        {
            var lifeline = lifelines[i];
            var button = LifelineButtons[i];
            button.GetComponent<Button>().interactable = true;
            var color = button.GetComponent<Image>().color;
            button.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 1.0f);
            button.GetComponent<LifeLineButton>().LifeLine = lifeline.LifeLine;
            switch (lifeline.LifeLine)
            {
                case LifeLineType.L5050:
                    button.GetComponent<Image>().sprite = this.LifeLine5050;
                    break;
                case LifeLineType.LSWAP:
                    button.GetComponent<Image>().sprite = this.LifeLineSwap;
                    break;
            }
        }
        int j = i - 1;
        // Remaining slots are disabled, dimmed and reset to NONE with the default icon.
        for (; i < LifelineButtons.Length; i++)
        {
            var button = LifelineButtons[i];
            button.GetComponent<Button>().interactable = false;
            var color = button.GetComponent<Image>().color;
            button.GetComponent<Image>().color = new Color(color.r, color.g, color.b, 0.470588235294118f);
            button.GetComponent<LifeLineButton>().LifeLine = LifeLineType.NONE;
            button.GetComponent<Image>().sprite = this.LifeLineDefault;
        }
        return j;
    }

    public void SetLifeLines(List<LifeLineCount> lifeLines)
    {
        LifeLines = lifeLines;
        // Redraws through the static Instance, so the buttons updated are the first-woken
        // manager's.
        Instance.UpdateLifeLineUI();
    }

    public void RemoveLifeLine(LifeLineType type)
    {
        if (LifeLines == null) return;
        var lifeLine = LifeLines.FirstOrDefault(x => x.LifeLine == type);
        if (lifeLine != null)
        {
            LifeLines.Remove(lifeLine);
        }
        // The profile update runs even when the type was not held.
        GamesparksManager.Instance.UpdateProfile();
    }

    private void Use5050LifeLine()
    {
        int[] remove = new int[3];
        int insertIndex = 0;

        
        // Expects four options with exactly one matching the answer, so the three wrong indices
        // fill the array; with the answer at option 2 it holds 0, 1 and 3.
        for (int i = 0; i < 4; i++)
        {
            if (QuestionManager.Instance.Options[i].text != QuestionManager.Instance.GetCurrentQuestion().Answer)
            {
                remove[insertIndex] = i;
                insertIndex++;
            }
        }

        
        // Shuffling picks two of the three wrong options at random to disable, leaving one wrong
        // answer and the correct one.
        remove = Utility.ShuffleArray(remove);
        QuestionManager.Instance.Buttons[remove[0]].GetComponent<Button>().interactable = false;
        QuestionManager.Instance.Buttons[remove[1]].GetComponent<Button>().interactable = false;

        
        RemoveLifeLine(LifeLineType.L5050);

        
        this.lifeLineUsed = true;
        UpdateLifeLineUI();
    }


    private void UseSwapLifeLine()
    {
        // Swap has its own flag, so it stays blocked even after SetLifeLineUsed clears the general
        // one.
        if (this.swapUsed)
        {
            return;
        }
        // The flip plays, the answer state is reset, then the replacement question appears.
        QuestionManager.Instance.PlayFlipAnimation();
        QuestionManager.Instance.ResetAnswerForSwapQuestion();
        QuestionManager.Instance.ShowSwapQuestion();
        this.swapUsed = true;
        RemoveLifeLine(LifeLineType.LSWAP);
        this.lifeLineUsed = true;
        UpdateLifeLineUI();
    }

    public void GiveBonusLifeLine()
    {
        // The integer Range excludes its upper bound, so this yields 1 or 2 before the cast.
        int lifeLineToAdd = UnityEngine.Random.Range(1, 3);
        LifeLineType type = (LifeLineType)lifeLineToAdd;
        // With three held nothing is added, so no slot plays the bonus animation.
        bool full = LifeLines != null && LifeLines.Count >= 3;
        int? index = AddLifeLine(type);
        // The returned index is the newest lifeline's slot, which plays the bonus animation.
        if (!full && index.HasValue && index.Value <= 2)
        {
            LifelineButtons[(int)index].GetComponent<Animator>().Play("BonusAnswer");
        }
    }

    public void SetLifeLineUsed(bool used = false)
    {
        this.lifeLineUsed = used;
    }

    public void SetSwapUsed(bool used = false)
    {
        this.swapUsed = used;
    }

    public void LoadLifeLinesFromGS()
    {
        string key = "LifeLines";
        GameSparks.Core.GSData playerData = GamesparksManager.Instance.GSProfile;
        
        // A missing profile, missing key or empty value loads an empty list, which still redraws
        // all slots as empty.
        if (playerData == null || !playerData.ContainsKey(key) || string.IsNullOrEmpty(playerData.GetString(key)))
        {
            SetLifeLines(new List<LifeLineCount>());
            return;
        }
        List<LifeLineCount> lifeLines = JsonMapper.ToObject<List<LifeLineCount>>(playerData.GetString("LifeLines"));
        SetLifeLines(lifeLines);
    }


    public void SaveLifeLinesToGS()
    {
        // A null list is saved as an empty JSON array under the same key the loader reads.
        string lifeLinesJSON = JsonMapper.ToJson(LifeLines ?? new List<LifeLineCount>());
        GamesparksManager.Instance.UpdateJsonSet(new Dictionary<string, object>(){{"LifeLines", lifeLinesJSON}});
    }
}
