/*
 * Keeps one LanguageString alive across scene loads in the static textResInstance: Awake reuses an
 * existing object named textResI, otherwise instantiates textRes, names it textResI and marks it
 * DontDestroyOnLoad.
 */
using UnityEngine;

public class CampMain : MonoBehaviour {
	
	public LanguageString textRes;
	public static LanguageString textResInstance;
	
	// Use this for initialization
	void Awake () {
		if (textResInstance == null)
		{
			GameObject textResObj = GameObject.Find("textResI");
			if (textResObj != null && (textResInstance = textResObj.GetComponent<LanguageString>()) != null)
			{
				//ok
			} else {
				textResInstance = Instantiate(textRes) as LanguageString;
				textResInstance.gameObject.name = "textResI";
				DontDestroyOnLoad(textResInstance.gameObject);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
