/// <summary>
/// How the player signs in: with a username and password, or through Facebook (saved password
/// "FB").
/// </summary>
public enum PlayerType
{
	Normal,
	Facebook
}
