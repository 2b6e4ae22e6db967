/*
 * On wake this marks passes as still loading and shows the loading state. On start it loads player
 * data only if the RewardsPlatform, StatsManager, GamesparksManager and GameManager instances all
 * exist. Otherwise it clears both itself.
 */
using UnityEngine;
using System.Collections;

public class InitializeStats : MonoBehaviour
    {
    public void Awake()
        {
        GamesparksManager.Instance.StillLoadingPasses = true;
        GamesparksManager.StartLoading();
        }
    public void Start()
        {
            StartCoroutine(CheckStats());
        }

        public IEnumerator CheckStats()
        {
        if (RewardsPlatform.Instance != null && StatsManager.Instance != null && GamesparksManager.Instance != null && GameManager.Instance != null)
        {
                GamesparksManager.Instance.LoadPlayerDataFromGS();
                StopAllCoroutines();
            }
        else
            {
            GamesparksManager.StopLoading();
            GamesparksManager.Instance.StillLoadingPasses = false;
        }
        yield return null;
        }
    }
