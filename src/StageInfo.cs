/*
 * Describes one stage as editor-set data: name ids, unlock requirements, entry costs, base,
 * paid-box, replay and quick-play rewards with random drop lists, and win conditions. Its stageId
 * is the key it exposes through IIndexedInfo. Two static checks recognise the survival stage by
 * id. The context-menu methods edit the drop lists in the editor: they copy one list over another,
 * pin cash and exp entries to the stage's own cash and exp amounts, and zero or restore the qty
 * range of non-quantity item and character entries.
 */
using UnityEngine;

[AddComponentMenu("staticRes/StageInfo")]
public class StageInfo : MonoBehaviour, IIndexedInfo
{
    public const int MAP_NAME_GROUP_ID = 8;
    public const int STAGE_NAME_GROUP_ID = 9;
    public const int CHAPTER_NAME_GROUP_ID = 10;
    public const int CHAPTER_COUNT = 6;

    public int stageId;
    public int stageNameId;
    public int mapNameId;
    public int chapterNameId;
    public int hardMode;
    public int enemyMilitaryForce;
    public string levelName;
    public string battleWaveName;
    public string spawnProgrammeGameObjectName;
    /// <summary>
    /// These are static rather than const, so they can be reassigned at run time; IsSurvivalStage
    /// reads SURVIVAL_STAGE_ID on each call.
    /// </summary>
    public static int SURVIVAL_CHAPTER_ID=20;
    public static int SURVIVAL_STAGE_ID=601;
    public Transform cameraParticleEffectPrefab;
    public ResourcesLoadedInlineTexture2D mapTextureRef;

    // unlock requirement
    public int reqFame;
    public int reqRank;
    public int reqKingLevel;
    public int reqStageId;
    public bool oneTimeStage;
    public int reqQuickPlayLimit;

    // pay
    public int payCash;
    public int payGoldCoin;
    public int payBattleEnergy;
    public int payVersusEnergy;

    // reward
    public int rewardFame;
    public int rewardPromoteRank;
    public int rewardExp;
    public int rewardCash;
    public int rewardGoldcoin;
    public int rewardBattleEnergy;
    public int rewardVersusEnergy;
    public RewardItemRec[] rewardRandomItems;

    // paid box 
    public int paidBoxCash;
    public int paidBoxGoldCoin;
    public RewardItemRec[] paidBoxRandomItems;

    // reward at replay
    public int replayRewardFame;
    public int replayRewardExp;
    public int replayRewardCash;
    public int replayRewardGoldcoin;
    public int replayRewardBattleEnergy;
    public int replayRewardVersusEnergy;
    public RewardItemRec[] replayRewardRandomItems;

    // quickplay rewards
    public int quickPlayRewardFame;
    public int quickPlayRewardExp;
    public int quickPlayRewardCash;
    public int quickPlayRewardGoldcoin;
    public int quickPlayRewardBattleEnergy;
    public int quickPlayRewardVersusEnergy;

    public int timeLimit;
    public int winKoCount;
    public int[] winBossNameIds;

    /// <summary>
    /// Callers that go through IIndexedInfo see stageId as the info id.
    /// </summary>
    int IIndexedInfo.InfoId
    {
        get { return this.stageId; }
    }

	public static bool IsSurvivalStage(int stageId)
	{
		return stageId == StageInfo.SURVIVAL_STAGE_ID;
	}

	/// <summary>
	/// This overload accepts null, and a missing stage is not treated as the survival stage.
	/// </summary>
	public static bool IsSurvivalStage(StageInfo stageInfo)
	{
		if(stageInfo == null)
			return false;
		return stageInfo.stageId == StageInfo.SURVIVAL_STAGE_ID;
	}

    /// <summary>
    /// The texture is resolved through mapTextureRef on every read, so that field must be assigned
    /// or the access throws.
    /// </summary>
    public Texture2D mapTexture
    {
        get { return mapTextureRef.getResLoaded(); }
    }

    /// <summary>
    /// Replaces paidBoxRandomItems with the array RewardItemRec.CloneArray builds from
    /// rewardRandomItems; the previous paid-box array is dropped.
    /// </summary>
    [ContextMenu("copy rewardItems to paidRewardItem")]
    public void copyRewardToPaidReward()
    {
        paidBoxRandomItems = RewardItemRec.CloneArray(rewardRandomItems);
    }

    [ContextMenu("copy rewardItems to replayRewardItem")]
    public void copyRewardToReplayReward()
    {
        replayRewardRandomItems = RewardItemRec.CloneArray(rewardRandomItems);
    }

    [ContextMenu("copy paidRewardItem to replayRewardItem")]
    public void copyPaidRewardToReplayReward()
    {
        replayRewardRandomItems = RewardItemRec.CloneArray(paidBoxRandomItems);
    }

    /// <summary>
    /// Pins each CASH and EXP entry to one fixed quantity by making qtyMin equal qtyMax. For
    /// example, rewardCash 500 makes a base CASH entry give exactly 500. All three arrays must be
    /// non-null, because a foreach over null throws.
    /// </summary>
    [ContextMenu("set droplist exp and cash")]
    public void setDropListExpCash()
    {
        foreach (RewardItemRec rec in rewardRandomItems)
        {
            if (rec.resourceType == Inventory.QuantityResourceEnum.CASH)
            {
                rec.qtyMin = rec.qtyMax = rewardCash;
            }
            if (rec.resourceType == Inventory.QuantityResourceEnum.EXP)
            {
                rec.qtyMin = rec.qtyMax = rewardExp;
            }
        }

        // Paid-box entries take the base rewardCash and rewardExp, because the stage has no
        // separate paid-box cash or exp amount.
        foreach (RewardItemRec rec in paidBoxRandomItems)
        {
            if (rec.resourceType == Inventory.QuantityResourceEnum.CASH)
            {
                rec.qtyMin = rec.qtyMax = rewardCash;
            }
            if (rec.resourceType == Inventory.QuantityResourceEnum.EXP)
            {
                rec.qtyMin = rec.qtyMax = rewardExp;
            }
        }

        // Replay entries take replayRewardCash and replayRewardExp instead of the base amounts.
        foreach (RewardItemRec rec in replayRewardRandomItems)
        {
            if (rec.resourceType == Inventory.QuantityResourceEnum.CASH)
            {
                rec.qtyMin = rec.qtyMax = replayRewardCash;
            }
            if (rec.resourceType == Inventory.QuantityResourceEnum.EXP)
            {
				rec.qtyMin = rec.qtyMax = replayRewardExp;
            }
        }
    }

    /// <summary>
    /// Acts on the base and replay lists only and leaves paid-box entries untouched. It zeroes the
    /// range of entries whose item is not a quantity item and of every entry that has a character.
    /// </summary>
    [ContextMenu("turn droplist quality to 0")]
    public void setDropListQuality0()
    {
        foreach (RewardItemRec rec in rewardRandomItems)
        {
			// Entries holding a quantity item, or holding neither an item nor a character, keep
			// their range.
			if ((rec.itemInfo != null && !InvItemInfo.isQtyItem(rec.itemInfo.itemClass))
				|| (rec.charBaseInfo != null))
            {
                rec.qtyMin = 0;
                rec.qtyMax = 0;
            }
        }

        foreach (RewardItemRec rec in replayRewardRandomItems)
        {
			if ((rec.itemInfo != null && !InvItemInfo.isQtyItem(rec.itemInfo.itemClass))
				|| (rec.charBaseInfo != null))
			{
				rec.qtyMin = 0;
				rec.qtyMax = 0;
			}
        }
    }

    /// <summary>
    /// Reverses the zeroing pass for the base and replay lists. A non-quantity item gets its rare
    /// value capped at 4, and a character entry gets charBaseInfo.DefaultQuality.
    /// </summary>
    [ContextMenu("restore rewardItems, replayRewardItem default quality")]
    public void setDropListDefaultQuality()
    {
        foreach (RewardItemRec rec in rewardRandomItems)
        {
			if (rec.itemInfo != null && !InvItemInfo.isQtyItem(rec.itemInfo.itemClass))
            {
                // For example, rare 6 gives qtyMin = qtyMax = 4 and rare 2 gives 2. The item
                // branch wins when an entry holds both an item and a character.
                rec.qtyMax = rec.qtyMin = Mathf.Min(rec.itemInfo.rare, 4);
            }
			else if(rec.charBaseInfo != null)
			{
                rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
        }

        foreach (RewardItemRec rec in replayRewardRandomItems)
        {
			if (rec.itemInfo != null && !InvItemInfo.isQtyItem(rec.itemInfo.itemClass))
			{
				rec.qtyMax = rec.qtyMin = Mathf.Min(rec.itemInfo.rare, 4);
			}
			else if(rec.charBaseInfo!=null)
			{
				rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
        }
    }

    /// <summary>
    /// Applies the same default-quality rule to paidBoxRandomItems alone.
    /// </summary>
    [ContextMenu("restore paidRewardItem default quality")]
    public void setPaidDropListDefaultQuality()
    {
        foreach (RewardItemRec rec in paidBoxRandomItems)
        {
			if (rec.itemInfo != null && !InvItemInfo.isQtyItem(rec.itemInfo.itemClass))
            {
                rec.qtyMax = rec.qtyMin = Mathf.Min(rec.itemInfo.rare, 4);
            }
			else if(rec.charBaseInfo != null)
			{
                rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
        }
    }
}
