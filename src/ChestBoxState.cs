/*
 * Holds the serializable state of one chest box on the end-of-stage menu: its costs, roulette
 * timing and seed, the reward it paid out, and the dialog handle whose closing is reported through
 * a callback.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class ChestBoxState
{
	public int boxId;

	public bool enabled;

	public bool showOpenButton;

	public int costCash;

	public int costGoldCoin;

	public bool rouletteOn;

	public EndStageMenu.DialogHandle dialogHandle;

	public EndStageMenu.OnButtonDelegate closeDialogCallback;

	/// <summary>
	/// Kept out of serialization, unlike the other fields of this state.
	/// </summary>
	[NonSerialized]
	public RewardItemRec[] rouletteItemList;

	public float rouletteStartTime;

	public int rouletteRandomSeed;

	public bool hasRewardItem;

	public RewardItemReceived itemReceived;

	public RewardItemRec rewardItem
	{
		get
		{
			return this.itemReceived.sourceRec;
		}
	}

	public int rewardItemQty
	{
		get
		{
			return this.itemReceived.rewardItemQty;
		}
	}

	public bool dialogOn
	{
		get
		{
			return this.dialogHandle != null && !this.dialogHandle.dialogClosed;
		}
	}

	/// <summary>
	/// The handle is dropped before the callback runs, so dialogOn already reads false inside the
	/// callback.
	/// </summary>
	public void onRouletteDialogOk()
	{
		this.dialogHandle = null;
		if (this.closeDialogCallback != null)
		{
			this.closeDialogCallback();
		}
	}
}
