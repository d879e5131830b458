using UnityEngine;
using System;

/// <summary>
/// Up-quality recipes for slot items (gems): a slot item listed here, and not disabled, can be
/// combined into resultItemInfo.
/// </summary>
public class SlotItemCompoundInfoRes : MonoBehaviour
{
	[Serializable]
	public class SlotItemCompoundInfo
	{
		public bool isDisabled;
		public InvItemInfo itemInfo;		// slot item to upgrade
		public InvItemInfo resultItemInfo;	// what it becomes
	}

	public SlotItemCompoundInfo[] slotItemCompoundInfoArray;

	public bool canUpQuality(int itemId)
	{
		if (slotItemCompoundInfoArray == null)
		{
			return false;
		}
		foreach (SlotItemCompoundInfo info in slotItemCompoundInfoArray)
		{
			if (info != null && !info.isDisabled && info.itemInfo != null && info.itemInfo.itemId == itemId && info.resultItemInfo != null)
			{
				return true;
			}
		}
		return false;
	}
}
