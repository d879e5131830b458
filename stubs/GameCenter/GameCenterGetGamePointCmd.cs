// Stand-in for the platform game-center plug-in (see README): gets the player's purchase and play points.
public class GameCenterGetGamePointCmd : GameCenterCmd
{
}
