/*
 * UI component on a leaderboard row that writes a rank, a display name and a score into its three
 * text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemData : MonoBehaviour
{
    public Text RankText;
    public Text NameText;
    public Text ScoreText;

    // Use this for initialization
    void Start()
    {

    }

    public void SetValues(string rank, string name, string score)
    {
        RankText.text = rank;
        NameText.text = name;
        ScoreText.text = score;
    }
}
