/*
 * Animates a three-bar indicator from the child images named top, middle and bottom. Awake hides
 * and tints them, and Start begins a coroutine that lights them from bottom to top in thirds of a
 * 0.7 second cycle. It then hides them all and repeats until StopAnimate stops it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class InternetAnimation : MonoBehaviour
{
    /// <summary>
    /// Index 0 is top, 1 is middle and 2 is bottom, so the animation's order depends on the order
    /// of the Add calls.
    /// </summary>
    private List<RectTransform> sprites;
    private bool working;
    private Color workingColor;
    private Color errorColor;
    void Awake()
    {
        sprites = new List<RectTransform>();
        sprites.Add((RectTransform)gameObject.transform.Find("top"));
        sprites.Add((RectTransform)gameObject.transform.Find("middle"));
        sprites.Add((RectTransform)gameObject.transform.Find("bottom"));

        workingColor = new Color(0.3f, 0.33f, 0.82f, 1f);
        errorColor = new Color(0.77f, 0f, 0f, 1f);

        sprites.ForEach(x => { x.gameObject.SetActive(false); });

        SetState(true);
    }

    void Start()
    {
        StartPlaying();
    }

    void StartPlaying()
    {
        // Without the three found bars there is nothing to animate.
        if (sprites == null || sprites.Count <= 0) return;
        StartCoroutine(Animate());
        
    }

    IEnumerator Animate()
    {
        float time = 0.7f;
        float temp = 0;
        // temp is reset to 0 at the end of each cycle, so this loop only ends when the coroutine
        // is stopped.
        while(temp <= time)
        {
            temp += Time.deltaTime;
            yield return new WaitForEndOfFrame();
            // With time 0.7 the cut points are 0.231 s and 0.462 s. Bars lit earlier stay on, so
            // the cycle builds up bottom, middle, top and then blanks all three.
            if(temp < 0.33f * time)
            {
                sprites[2].gameObject.SetActive(true);
            }else
            if(temp >= 0.33f * time && temp < 0.66f * time)
            {
                sprites[1].gameObject.SetActive(true);
            }
            else if (temp >= 0.66f * time && temp < time)
            {
                sprites[0].gameObject.SetActive(true);
            }
            else
            {
                sprites.ForEach(x => { x.gameObject.SetActive(false); });
                temp = 0;
            }
        }
    }

    void StopAnimate()
    {
        this.StopAllCoroutines();
        sprites.ForEach(x => { x.gameObject.SetActive(false); });
    }

    /// <summary>
    /// Recolours every bar's Image, working blue or error red, without changing which bars are
    /// visible.
    /// </summary>
    void SetState(bool isWorking)
    {
        working = isWorking;
        Color newColor = working ? workingColor : errorColor;
        sprites.ForEach(x => { x.GetComponent<Image>().color = newColor; });
    }
}
