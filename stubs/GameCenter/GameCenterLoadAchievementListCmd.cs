// Stand-in for the platform game-center plug-in (see README): loads the game's achievements into GameCenter._achievementList.
public class GameCenterLoadAchievementListCmd : GameCenterCmd
{
}
