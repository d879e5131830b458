// Stand-in for the 360 game-center SDK's friend-rank row (see README): one friend's place on a leaderboard.
public class GameCenter360FriendRank
{
	public string qid;
	public string nick;
	public string avatar;
	public string rank;
	public string score;
}
