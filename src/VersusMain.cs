using UnityEngine;

/// <summary>
/// Versus-mode scene controller: owns the simulation clock the Soldiers animate by.
/// </summary>
[AddComponentMenu("versus/VersusMain")]
public class VersusMain : MonoBehaviour
{
	/// <summary>
	/// Screen rect of the arrow back effect shown by Soldiers.
	/// </summary>
	public static Rect arrowBackEffectRect = new Rect(0, 0, 960, 640);

	/// <summary>
	/// Seconds of versus simulation played so far.
	/// </summary>
	public float time = 0f;

	void Update()
	{
		time += Time.deltaTime;
	}
}
