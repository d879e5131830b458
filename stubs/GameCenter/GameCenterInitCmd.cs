// Stand-in for the platform game-center plug-in (see README): opens the game center for a game.
public class GameCenterInitCmd : GameCenterCmd
{
	public string _gameIdentifier;
}
