/*
 * Holds a dust particle prefab, a dust position mode and a floor offset, and reports its own world
 * Y as the floor height.
 */
using UnityEngine;

[AddComponentMenu("battle field/FootDustArea")]
public class FootDustArea : MonoBehaviour {
	public ParticleEmitter particlePrefab;
	
	public FootDustPosEnum dustPosType = FootDustPosEnum.HalfCharacterHeight;
	
	public Vector3 floorLocalY;
	
	public float FloorY {
		get { return this.transform.position.y; }
	}
}
