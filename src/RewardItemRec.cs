using UnityEngine;
using System;

/// <summary>
/// One weighted entry of a reward table (StageInfo.rewardRandomItems, paid box, prize lists): an
/// item (itemInfo), a character or supporter (charBaseInfo), or a quantity resource
/// (resourceType != NONE), with a quantity range. For equipment, characters and supporters the
/// "quantity" is the quality they are given.
/// </summary>
[Serializable]
public class RewardItemRec : ICloneable
{
	public InvItemInfo itemInfo;
	public CharBaseInfo charBaseInfo;
	public Inventory.QuantityResourceEnum resourceType;
	public int qtyMin;
	public int qtyMax;
	public int probability;

	/// <summary>
	/// A quantity in qtyMin..qtyMax, both ends included (qtyMin when the range is empty).
	/// </summary>
	public int qtyRandom()
	{
		if (qtyMax <= qtyMin)
		{
			return qtyMin;
		}
		return UnityEngine.Random.Range(qtyMin, qtyMax + 1);
	}

	public object Clone()
	{
		return MemberwiseClone();
	}

	/// <summary>
	/// Weighted pick, chance probability / sum, like ChestInfo.randomChestItem. Null for a null or
	/// empty table; when no entry has a positive weight every entry is equally likely.
	/// </summary>
	public static RewardItemRec randomRewardItem(RewardItemRec[] items)
	{
		if (items == null || items.Length == 0)
		{
			return null;
		}
		int probabilitySum = 0;
		foreach (RewardItemRec item in items)
		{
			if (item != null && item.probability > 0)
			{
				probabilitySum += item.probability;
			}
		}
		if (probabilitySum <= 0)
		{
			return items[UnityEngine.Random.Range(0, items.Length)];
		}
		int randomNumber = UnityEngine.Random.Range(0, probabilitySum);
		foreach (RewardItemRec item in items)
		{
			if (item == null || item.probability <= 0)
			{
				continue;
			}
			randomNumber -= item.probability;
			if (randomNumber < 0)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// A new array of clones (null entries stay null); null gives null.
	/// </summary>
	public static RewardItemRec[] CloneArray(RewardItemRec[] items)
	{
		if (items == null)
		{
			return null;
		}
		RewardItemRec[] result = new RewardItemRec[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			result[i] = items[i] != null ? (RewardItemRec)items[i].Clone() : null;
		}
		return result;
	}
}
