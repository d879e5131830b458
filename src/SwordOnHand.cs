/*
 * Adds no members to WeaponOnHand and is listed under its own component menu path.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/SwordOnHand")]
public class SwordOnHand: WeaponOnHand
{	
}
