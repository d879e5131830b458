using UnityEngine;

/// <summary>
/// Progress bar helper; the game only uses the ratio helper.
/// </summary>
public class GuiProgressBar : MonoBehaviour
{
	/// <summary>
	/// value / max, or 0 when max is not positive (no division by zero for empty tables or dead units).
	/// </summary>
	public static float safeDiv(float value, float max)
	{
		if (max <= 0f)
		{
			return 0f;
		}
		return value / max;
	}
}
