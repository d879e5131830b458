/*
 * Plays a particle effect each time the object is enabled: OnEnable records the start time,
 * activates the children, plays any audio and starts emission. After duration seconds Update stops
 * emission and destroys the object once no particles remain.
 */
using UnityEngine;

public class CachedEffect : MonoBehaviour
{
	public float duration = 0.2f;
	float startTime;

	ParticleEmitter[] cEmitters;
	
	GameObject[] childs;
	
	void Awake ()
	{
		childs = new GameObject[transform.GetChildCount()];
		for (int i = 0; i < transform.GetChildCount(); i++)
		{
			childs[i] = transform.GetChild(i).gameObject;
		}
		cEmitters = gameObject.transform.GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter emitter in cEmitters){
			emitter.emit = false;
		}
	}
 
	void Update ()
	{
		// Stops emitting once duration has passed; e.g. with 0.2 emission lasts 0.2 s, and
		// destruction waits until the live particle count reaches zero.
		if (startTime + duration < Time.time) {
			int particlesAliveCount = 0;
			foreach (ParticleEmitter emitter in cEmitters){
				emitter.emit = false;
				particlesAliveCount += emitter.particleCount;
			}
			if (particlesAliveCount <= 0)
			{
				Destroy(gameObject);
			}
		}
	}

	void OnEnable ()
	{
		startTime = Time.time;
		foreach (GameObject child in childs){
			child.active = true;
		}
		if(audio){
			audio.Play();
		}
		
		foreach (ParticleEmitter emitter in cEmitters){
			emitter.emit = true;
		}
	}

	void OnDisable()
	{
		foreach (ParticleEmitter emitter in cEmitters){
			if (emitter){
				emitter.emit = false;
			}
		}
	}
}
