/*
 * Serializable snapshot of one player: identity and contact fields, level, scores and experience,
 * passes, rewards profile, and lists of sessions, lifelines, registrations and venue stars. It
 * also carries an UpdatedToGS flag and an update time that this class itself never sets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


[Serializable]
public class PlayerData
{
    public PlayerType PlayerType;
    public string GamesparksId;
    public int PlayerLevel;
    public int Score;
    public int HighScore;
    public int ExperiencePoints;
    public int RequiredExperiencePoints;
    public DateTime RegisrationTimestamp;
    public DateTime BoostEndingTime;
    public int GamePasses;
    public string Username, FirstName, LastName, Gender, Email;
    public int AvatarIndex;
    public int Age;
    public string BirthDateMonth;
    public string MobileNumber;
    public string HomeVenue;
    public RewardsGSModel RewardsProfile;
    public List<SessionDetails> SessionDetails;
    public List<LifeLineCount> LifeLines;
    public List<RegisterResponse> Registerations;
    public List<VenueStars> VenueStars;

    public bool UpdatedToGS;
    public DateTime UpdatedTime;
}
