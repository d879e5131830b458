// Stand-in for the platform game-center plug-in (see README): loads the player's achievement progress into GameCenter._playerAchievementList.
public class GameCenterLoadPlayerAchievementListCmd : GameCenterCmd
{
}
