/*
 * Coroutine helpers for delayed callbacks. The two timers count a duration down by the frame delta
 * once per end of frame, then invoke an optional callback. The constants set the lobby and
 * answer-display durations in seconds.
 */
using System;
using System.Collections;
using UnityEngine;

public static class TimeManager
{
    public const float SessionLobbyInSeconds = 15;
    public const float ShowSessionRightAnswerForSeconds = 2;
    public const float ShowRightAnswerForSeconds = 2;
    public const float ShowSessionAnswerInSeconds = 15;
    public const float ShowSingleAnswerInSeconds = 15;

    public static IEnumerator ExecuteOnLobbyEnd(Action callback = null)
    {
        var tempTime = SessionLobbyInSeconds;
        while (tempTime > 0)
        {
            yield return new WaitForEndOfFrame();
            tempTime -= Time.deltaTime;
        }
        if (callback != null)
        {
            callback();
        }
    }

    public static IEnumerator WaitAndExecute(float time, Action callback = null)
    {
        var tempTime = time;
        while (tempTime > 0)
        {
            yield return new WaitForEndOfFrame();
            tempTime -= Time.deltaTime;
        }
        if (callback != null)
        {
            callback();
        }
    }

    public static IEnumerator ExecuteAsync(Action action)
    {
        // Runs on the coroutine's first step, so inside the StartCoroutine call on the main
        // thread, then yields one frame.
        action();
        yield return null;
    }
}
