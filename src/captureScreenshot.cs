/*
 * On Shift+P, logs the data path and writes a screenshot into a relative png folder, naming the
 * file from the current local time. Awake schedules the object's own destruction as soon as it is
 * created.
 */
using UnityEngine;

public class captureScreenshot : MonoBehaviour {
	private static captureScreenshot _instance;

	void Awake() 
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.P))
		{
			if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
			{
                Debug.Log(Application.dataPath);
                string tempFileName = System.DateTime.Now.ToString("yyyy-MM-dd hhmmss");
                System.IO.Directory.CreateDirectory("png");
                Application.CaptureScreenshot("png/" + tempFileName + ".png");
			}
		}
	}

}
