/// <summary>
/// None while in the menu; Single for a quick game; Venue for a contest at a venue.
/// </summary>
public enum GameMode
{
	None,
	Single,
	Venue
}
