/*
 * Static soldier art: flipbook materials for each animation state, plus the state durations that
 * Soldier divides elapsed time by to pick a frame.
 */
using UnityEngine;
using System;

[AddComponentMenu("staticRes/SoldierFrameset")]
public class SoldierFrameset:MonoBehaviour {
	
	public const float idleAnimTime=1.0f;
	public const float walkAnimTime=1.0f;
	public const float attackAnimTime=0.5f;
	public const float dieAnimTime=0.5f;
	public const float hittedAnimTime=0.5f;
	
	[Serializable]
	public class Anim {
		public Texture2D[] frames;
		public Material[] frameMaterials;
	}
	public int kingdomId;
	public bool isGeneral;
	public WeaponType weaponType;
	public WeaponType weaponType2;
	public bool isRightTeam;
	public Texture2D[] rawFrames;
	public Vector2 hotspot;
	public Anim idleAnim;
	public Anim walkAnim;
	public Anim attackAnim;
	public Anim dieAnim;
	public Anim hittedAnim;

}
