using UnityEngine;

/// <summary>
/// Deletes every stored PlayerPrefs key as soon as its object wakes.
/// </summary>
public class Reset : MonoBehaviour
{
    void Awake()
    {
        PlayerPrefs.DeleteAll();
    }
}
