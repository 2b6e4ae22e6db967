/// <summary>
/// Lists the states the game can be in, one value each.
/// </summary>
public enum GameState
{
	PlayerInput,
	Playing,
	Waiting,
	Lobby,
	Menu,
	CategorySelect,
	GameOver
}
