/*
 * Holds a rewards player id, name and email and mirrors them into PlayerPrefs under fixed keys.
 * Every constructor except the empty one calls SetRPPrefs, so building or copying a model also
 * overwrites the stored values. GetRewardsGSModel rebuilds a model from those keys, where missing
 * keys read as empty strings, and in doing so writes them back again.
 */
using UnityEngine;
using System;

[Serializable]
public class RewardsGSModel
{
    public RewardsGSModel()
    {
    }

    public RewardsGSModel(SignUpResponse signup)
    {
        RPPlayerId = signup.playerId;
        RPPlayerName = signup.displayName;
        RPPlayerEmail = signup.email;
        SetRPPrefs();
    }

    /// <summary>
    /// Copies the three values and also saves them, replacing whatever was stored.
    /// </summary>
    public RewardsGSModel(RewardsGSModel model)
    {
        RPPlayerId = model.RPPlayerId;
        RPPlayerName = model.RPPlayerName;
        RPPlayerEmail = model.RPPlayerEmail;
        SetRPPrefs();
    }

    public RewardsGSModel(string playerId, string displayName, string email)
    {
        RPPlayerId = playerId;
        RPPlayerName = displayName;
        RPPlayerEmail = email;
        SetRPPrefs();
    }

    public string RPPlayerId { get; set; }

    public string RPPlayerName { get; set; }

    public string RPPlayerEmail { get; set; }

    public void SetRPPrefs()
    {
        PlayerPrefs.SetString("RPPlayerId", RPPlayerId);
        PlayerPrefs.SetString("RPPlayerName", RPPlayerName);
        PlayerPrefs.SetString("RPPlayerEmail", RPPlayerEmail);
    }

    public static RewardsGSModel GetRewardsGSModel()
    {
        return new RewardsGSModel(PlayerPrefs.GetString("RPPlayerId"), PlayerPrefs.GetString("RPPlayerName"), PlayerPrefs.GetString("RPPlayerEmail"));
    }
}
