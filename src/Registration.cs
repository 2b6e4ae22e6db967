/*
 * Serializable shapes for a registration request, a user-info change request and a registration
 * response. The value constructors normalise names, sex and the user name by trimming and
 * lowercasing them, so "  Ann " becomes "ann", and a null or empty value becomes an empty string.
 * Phone number and birth date pass through unchanged.
 */
using System;

[System.Serializable]
public class RewardsRegisterRequest
{
    public RewardsRegisterRequest()
    {
    }

    public RewardsRegisterRequest(string firstName, string lastName, string phoneNumber, string birthDate, int age, string sex,  bool acceptedTos, bool optInOffers)
    {
        this.firstName = string.IsNullOrEmpty(firstName) ? string.Empty : firstName.Trim().ToLower();
        this.lastName = string.IsNullOrEmpty(lastName) ? string.Empty :  lastName.Trim().ToLower();
        // Phone number and birth date are stored exactly as given, with no trimming or checks.
        this.phoneNumber = phoneNumber;
        this.birthDate = birthDate;
        this.age = age;
        this.sex = string.IsNullOrEmpty(sex) ? string.Empty : sex.Trim().ToLower();
        this.acceptedTos = acceptedTos;
        this.optInOffers = optInOffers;
    }

    /// <summary>
    /// No constructor sets playerId, so it stays null until assigned.
    /// </summary>
    public string playerId { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string phoneNumber { get; set; }
    public string birthDate { get; set; }
    public int age { get; set; }
    public string sex { get; set; }    
    public bool acceptedTos { get; set; }
    public bool optInOffers { get; set; }
}

[System.Serializable]
public class UserInfoChangeRequest
{
    public UserInfoChangeRequest()
    {
    }

    public UserInfoChangeRequest(string userName, string firstName, string lastName, string phoneNumber, string birthDate, int age, string sex, string email, int avatarIndex)
    {
        this.userName = string.IsNullOrEmpty(userName) ? string.Empty : userName.Trim().ToLower();
        this.firstName = string.IsNullOrEmpty(firstName) ? string.Empty : firstName.Trim().ToLower();
        this.lastName = string.IsNullOrEmpty(lastName) ? string.Empty : lastName.Trim().ToLower();
        this.phoneNumber = phoneNumber;
        this.birthDate = birthDate;
        this.age = age;
        this.sex = string.IsNullOrEmpty(sex) ? string.Empty : sex.Trim().ToLower();
        // Email is trimmed but not lowercased, and unlike the other strings it has no null check,
        // so a null email throws here.
        this.email = email.Trim();
        this.avatarIndex = avatarIndex;
    }

    public string playerId { get; set; }
    public string userName { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string phoneNumber { get; set; }
    public string birthDate { get; set; }
    public int age { get; set; }
    public string sex { get; set; }
    public string email { get; set; }
    public int avatarIndex { get; set; }
}


[System.Serializable]
public class RegisterResponse
{
    public RegisterResponse()
    {
    }

    public string venueId { get; set; }
    public string playerId { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string phoneNumber { get; set; }
    public string birthDate { get; set; }
    public int age { get; set; }
    public string sex { get; set; }
    public bool acceptedTos { get; set; }
    public bool optInOffers { get; set; }
    /// <summary>
    /// The response carries two separate completion flags that are set apart from the registration
    /// fields.
    /// </summary>
    public bool IsRewardRegComplete { get; set; }
    public bool IsPlayRegComplete { get; set; }
}
