// Stand-in for the platform game-center plug-in (see README): a game-center request; excute() runs it and the
// answer comes through GameCenter's events.
public abstract class GameCenterCmd
{
	public void excute()
	{
		GameCenter.instance().excute(this);
	}
}
