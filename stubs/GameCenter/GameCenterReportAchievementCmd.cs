// Stand-in for the platform game-center plug-in (see README): reports an achievement's progress (percent).
public class GameCenterReportAchievementCmd : GameCenterCmd
{
	public string _achievementIdentifier;
	public float _percentage;
}
