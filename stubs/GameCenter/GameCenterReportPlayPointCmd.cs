// Stand-in for the platform game-center plug-in (see README): adds play points of a type.
public class GameCenterReportPlayPointCmd : GameCenterCmd
{
	public string _playPointType;
	public int _point;
}
