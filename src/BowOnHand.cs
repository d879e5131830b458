/*
 * Adds no members; only gives WeaponOnHand its own component menu entry.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/BowOnHand")]
public class BowOnHand : WeaponOnHand {
}
