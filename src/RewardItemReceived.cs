/*
 * Holds one received reward and its source record. Clone returns a copy whose itemData is
 * instantiated anew and whose charData and supporterData are their own Clone results, while
 * sourceRec stays shared.
 */
using UnityEngine;
using System;

[Serializable]
public class RewardItemReceived : ICloneable
{
	public RewardItemRec sourceRec;
	public InvItemData itemData;
	public CharAttrib charData;
	public SupporterAttrib supporterData;
    public int rewardItemQty;

	public object Clone()
	{
        RewardItemReceived rtn = (RewardItemReceived)MemberwiseClone();

		if (itemData != null)
		{
			rtn.itemData = UnityEngine.Object.Instantiate(itemData) as InvItemData;
		}

		if (charData != null)
		{
			rtn.charData = charData.Clone();
		}

		if (supporterData != null)
		{
			rtn.supporterData = supporterData.Clone();
		}

		return rtn;
	}
}
