using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static registry of every living IAttacked (units and chests add themselves in Start and remove
/// themselves when they die or are destroyed), and the layer mask of all their layers.
/// </summary>
public class IAttackedStatic
{
	/// <summary>
	/// Only grows: each unit and chest ORs its layer in on Start.
	/// </summary>
	public static int allAttackedLayerMask = 0;
	public static List<IAttacked> livingAttackTargets = new List<IAttacked>();

	/// <summary>
	/// The unit or chest a collider belongs to (on the collider or its direct parent), or null.
	/// </summary>
	public static IAttacked getIAttacked(Collider colld)
	{
		if (colld == null || ((1 << colld.gameObject.layer) & allAttackedLayerMask) == 0)
		{
			return null;
		}
		Unit unit = Unit.getUnit(colld);
		if (unit != null)
		{
			return unit;
		}
		return Chest.getChest(colld);
	}
}
