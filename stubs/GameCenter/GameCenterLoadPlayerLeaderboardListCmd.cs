// Stand-in for the platform game-center plug-in (see README): loads a leaderboard's scores (player name -> score) into GameCenter._playerLeaderboardList.
public class GameCenterLoadPlayerLeaderboardListCmd : GameCenterCmd
{
	public string _leaderboardIdentifier;
}
