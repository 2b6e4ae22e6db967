using UnityEngine;
using System;

/// <summary>
/// Login payload of an email and app id. The value constructor trims both, so neither may be null.
/// </summary>
public class RewardsLoginModel
{
    public string email;
    public string app_id;

    public RewardsLoginModel()
    {
    }

    public RewardsLoginModel(string email, string app_id)
    {
        this.email = email.Trim();
        this.app_id = app_id.Trim();
    }
}
