/*
 * Serializable shapes for a sign-up reply with its player id, and for a sign-in error's message
 * and code.
 */
using System;

[Serializable]
public class SignUpResponse
{
    public string email;
    public string displayName;
    public string playerId;
    public string firstName;
}

[Serializable]
public class SignInErrorResponse
{
    public string message;
    public string code;
}
