/*
 * Holds an effect object that is returned by GetEffect.
 */
using UnityEngine;

public class FootEffect : MonoBehaviour {
	public GameObject effect;
	
	public GameObject GetEffect(){
		return effect;
	}
}
