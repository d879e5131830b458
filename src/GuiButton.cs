using UnityEngine;

/// <summary>
/// An on-screen battle button: held while the mouse button (or touch) is down inside rect
/// (GUI coordinates, top-left origin, 960x640 screen). Reads like Input.GetButton/GetButtonDown.
/// </summary>
[AddComponentMenu("battle gui/GuiButton")]
public class GuiButton : MonoBehaviour
{
	public Rect rect = new Rect(0, 0, 100, 100);
	public Texture2D texture;
	public Texture2D pressedTexture;

	bool curState = false;
	bool prevState = false;
	int stateFrame = -1;

	void Update()
	{
		refreshState();
	}

	void refreshState()
	{
		if (stateFrame == Time.frameCount)
		{
			return;
		}
		stateFrame = Time.frameCount;
		prevState = curState;
		curState = false;
		if (enabled && Input.GetMouseButton(0))
		{
			Vector3 mouse = Input.mousePosition;
			curState = rect.Contains(new Vector2(mouse.x, Screen.height - mouse.y));
		}
	}

	public bool GetButton()
	{
		refreshState();
		return curState;
	}

	/// <summary>
	/// True only in the frame the button became held.
	/// </summary>
	public bool GetButtonDown()
	{
		refreshState();
		return curState && !prevState;
	}

	void OnGUI()
	{
		Texture2D tex = curState && pressedTexture != null ? pressedTexture : texture;
		if (tex != null)
		{
			GUI.DrawTexture(rect, tex);
		}
	}
}
