/*
 * Sign-up payload. The value constructor trims all three strings and lowercases the display and
 * first names, so "  Bob " becomes "bob", and none of them may be null.
 */
using System;

public class SignUpModel
{
    public string email;
    public string displayName;
    public string firstName;

    public SignUpModel()
    {
    }

    public SignUpModel(string email, string displayName, string firstName)
    {
        this.email = email.Trim();
        this.displayName = displayName.Trim().ToLower();
        this.firstName = firstName.Trim().ToLower();
    }
}
