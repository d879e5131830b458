using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
	public float delayDestroyTime = 0;
	
	// Use this for initialization
	void Start ()
	{
		// A delay of 0 destroys the object at the end of the current frame.
		Object.Destroy(gameObject, delayDestroyTime);		
	}	
}
