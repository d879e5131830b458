using UnityEngine;

/// <summary>
/// Leaves the game (settings popup "leave game", login screen button).
/// </summary>
public class QuitGameManager
{
	public static void quit()
	{
		Debug.Log("QuitGameManager: quit");
		Application.Quit();
	}
}
