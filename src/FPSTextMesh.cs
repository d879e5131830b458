/*
 * Counts frames rendered by this camera object. Once at least one second and five frames have
 * passed, it writes the average frame rate to a TextMesh.
 */
using UnityEngine;

public class FPSTextMesh : MonoBehaviour {
	public TextMesh targetTextMesh = null;
	
	private int frameCounted = 0;
	private float lastSecRealTimer = 0f;
	private float lastFrameRealTime = 0f;
	
	void Awake() {
		lastSecRealTimer = Time.realtimeSinceStartup;
		frameCounted = 0;
	}
	
	void OnPostRender()
	{
		frameCounted += 1;
		lastFrameRealTime = Time.realtimeSinceStartup;
		// Uses real time, so time scale has no effect. Example: 30 frames over 1.2 s shows "25.0
		// fps".
		if (lastFrameRealTime - lastSecRealTimer >= 1f && frameCounted >= 5) {
			float fps = frameCounted/(lastFrameRealTime - lastSecRealTimer);
			frameCounted = 0;
			lastSecRealTimer = lastFrameRealTime;
			targetTextMesh.text = string.Format("{0:F1} fps",fps);
		}
	}
}
