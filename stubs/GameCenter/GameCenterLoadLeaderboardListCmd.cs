// Stand-in for the platform game-center plug-in (see README): loads the game's leaderboards into GameCenter._leaderboardList.
public class GameCenterLoadLeaderboardListCmd : GameCenterCmd
{
}
