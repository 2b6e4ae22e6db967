/*
 * Reads one stored string and one stored integer preference on demand and writes them into val,
 * each wrapped in dollar signs.
 */
using UnityEngine;

public class GetPlayerPrefValue : MonoBehaviour
{
    public string prefstring;
    public string val;

    public string prefInt;
    public void GetValue()
    {
        val = string.Format("${0}$  ${1}$", PlayerPrefs.GetString(prefstring), PlayerPrefs.GetInt(prefInt));
    }
}
