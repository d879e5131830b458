// Stand-in for the platform game-center plug-in (see README): reports a score to a leaderboard (the best one counts).
public class GameCenterReportLeaderboardCmd : GameCenterCmd
{
	public string _leaderboardIdentifier;
	public long _value;
}
