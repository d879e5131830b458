using UnityEngine;

/// <summary>
/// The on-screen move stick: while the mouse button (or touch) is held after a press inside rect
/// (GUI coordinates, top-left origin), the axes are the offset of the pointer from the press
/// position divided by radius, clamped to length 1; x to the right, y up. Released: 0.
/// </summary>
[AddComponentMenu("battle gui/Joystick")]
public class Joystick : MonoBehaviour
{
	public Rect rect = new Rect(0, 340, 300, 300);
	public float radius = 80f;
	public Texture2D backTexture;
	public Texture2D thumbTexture;

	bool holding = false;
	Vector2 pressPos;
	Vector2 axis = Vector2.zero;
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
		if (!enabled || !Input.GetMouseButton(0))
		{
			holding = false;
			axis = Vector2.zero;
			return;
		}
		Vector3 mouse = Input.mousePosition;
		Vector2 guiPos = new Vector2(mouse.x, Screen.height - mouse.y);
		if (!holding)
		{
			if (!rect.Contains(guiPos))
			{
				axis = Vector2.zero;
				return;
			}
			holding = true;
			// A press away from the centre moves at once toward that side.
			pressPos = new Vector2(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f);
		}
		float dx = (guiPos.x - pressPos.x) / radius;
		float dy = (pressPos.y - guiPos.y) / radius;
		float length = Mathf.Sqrt(dx * dx + dy * dy);
		if (length > 1f)
		{
			dx /= length;
			dy /= length;
		}
		axis = new Vector2(dx, dy);
	}

	public float GetXAxis()
	{
		refreshState();
		return axis.x;
	}

	public float GetYAxis()
	{
		refreshState();
		return axis.y;
	}

	void OnGUI()
	{
		if (backTexture != null)
		{
			GUI.DrawTexture(rect, backTexture);
		}
		if (thumbTexture != null)
		{
			float cx = rect.x + rect.width * 0.5f + axis.x * radius;
			float cy = rect.y + rect.height * 0.5f - axis.y * radius;
			GUI.DrawTexture(new Rect(cx - 32, cy - 32, 64, 64), thumbTexture);
		}
	}
}
