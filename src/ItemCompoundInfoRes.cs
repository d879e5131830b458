using UnityEngine;
using System;

/// <summary>
/// Compound recipes: collecting QUALITY_REQ_QTY[quality] pieces of the material reqItemInfo gives
/// (or raises to that quality) the result, an item (itemInfo) or a character / supporter
/// (charBaseInfo). Disabled recipes are flagged, not removed. The getCompound* methods build the
/// preview instance shown for a material before the player owns the result.
/// </summary>
public class ItemCompoundInfoRes : MonoBehaviour
{
	[Serializable]
	public class CompoundInfo
	{
		public bool isDisabled;
		public InvItemInfo reqItemInfo;		// required material

		public InvItemInfo itemInfo;		// result item, or
		public CharBaseInfo charBaseInfo;	// result char / supporter
	}

	/// <summary>
	/// Material pieces needed to compound the result at quality q (index q); the last index is the
	/// highest quality that can be reached.
	/// </summary>
	public static int[] QUALITY_REQ_QTY = { 10, 20, 30, 50, 80, 120 };

	public CompoundInfo[] compoundInfoArray;

	private CompoundInfo findByMaterial(int itemId)
	{
		if (compoundInfoArray == null)
		{
			return null;
		}
		foreach (CompoundInfo compoundInfo in compoundInfoArray)
		{
			if (compoundInfo != null && compoundInfo.reqItemInfo != null && compoundInfo.reqItemInfo.itemId == itemId)
			{
				return compoundInfo;
			}
		}
		return null;
	}

	/// <summary>
	/// A new quality-0 item made by the recipe of material itemId, or null when there is none.
	/// </summary>
	public InvItemData getCompoundItem(int itemId)
	{
		CompoundInfo compoundInfo = findByMaterial(itemId);
		if (compoundInfo == null || compoundInfo.itemInfo == null)
		{
			return null;
		}
		return InvItemData.createItemData(compoundInfo.itemInfo, 1, 0);
	}

	/// <summary>
	/// A new quality-0 character made by the recipe of material itemId, or null when there is none.
	/// </summary>
	public CharAttrib getCompoundChar(int itemId)
	{
		CompoundInfo compoundInfo = findByMaterial(itemId);
		CharInfo charInfo = compoundInfo != null ? compoundInfo.charBaseInfo as CharInfo : null;
		if (charInfo == null)
		{
			return null;
		}
		return CharAttrib.createCharAttrib(charInfo, 0);
	}

	/// <summary>
	/// A new quality-0 supporter made by the recipe of material itemId, or null when there is none.
	/// </summary>
	public SupporterAttrib getCompoundSupporter(int itemId)
	{
		CompoundInfo compoundInfo = findByMaterial(itemId);
		SupporterInfo supporterInfo = compoundInfo != null ? compoundInfo.charBaseInfo as SupporterInfo : null;
		if (supporterInfo == null)
		{
			return null;
		}
		return SupporterAttrib.createSupporterAttrib(supporterInfo, 0);
	}
}
