/*
 * Only holds two Bullet prefab references, a normal and a special one.
 */
using UnityEngine;

public class BulletEmitter : MonoBehaviour {
	
	public Bullet bulletPrefab;
	public Bullet specialBulletPrefab;
}
