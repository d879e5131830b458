using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One item the player owns: what it is (itemInfo) plus its own state (quantity for stacked items,
/// quality, mod level, opened sockets with the gems in them). It is to InvItemInfo what CharAttrib
/// is to CharInfo. A Unity object that is not part of any scene (so it survives level loads):
/// Inventory destroys it with Destroy when it leaves the bag, and RewardItemReceived copies it
/// with Instantiate.
/// </summary>
public class InvItemData : ScriptableObject, ISaveSerializable
{
	public static long nextUniqueId = 20000;

	public InvItemInfo itemInfo;
	public string itemUniqueId;
	public int qty;
	public int quality;
	public int modLevel;
	public int minLevel;
	public int rare;
	/// <summary>
	/// Set when the item enters the bag, so the screens can mark it as new.
	/// </summary>
	public bool newFlag;
	/// <summary>
	/// One entry per opened socket: the gem embedded there, or null for an empty socket. Null when
	/// no socket is open.
	/// </summary>
	public InvItemInfo[] slotItemInfos;

	/// <summary>
	/// A blank record. (Unity's ScriptableObject.CreateInstance would do; the engine stand-in
	/// does not have it, and a plain construction is equivalent there.)
	/// </summary>
	private static InvItemData newInstance()
	{
		return new InvItemData();
	}

	/// <summary>
	/// Number of opened sockets (the length of slotItemInfos).
	/// </summary>
	public int MaxSlot
	{
		get { return slotItemInfos != null ? slotItemInfos.Length : 0; }
	}

	/// <summary>
	/// Stacked by quantity (every class except EQUIP).
	/// </summary>
	public bool isQtyItem
	{
		get { return itemInfo != null && InvItemInfo.isQtyItem(itemInfo.itemClass); }
	}

	/// <summary>
	/// A new item of itemInfo without a unique id (the inventory gives one when it is added).
	/// Level requirement and rarity start as the info's.
	/// </summary>
	public static InvItemData createItemData(InvItemInfo itemInfo, int qty, int quality)
	{
		InvItemData itemData = newInstance();
		itemData.itemInfo = itemInfo;
		itemData.qty = qty;
		itemData.quality = quality;
		itemData.modLevel = 0;
		if (itemInfo != null)
		{
			itemData.name = itemInfo.name;
			itemData.minLevel = itemInfo.minLevel;
			itemData.rare = itemInfo.rare;
		}
		return itemData;
	}

	/// <summary>
	/// A separate copy with the same values (the socket array is copied too).
	/// </summary>
	public InvItemData Clone()
	{
		InvItemData itemData = newInstance();
		itemData.name = name;
		itemData.itemInfo = itemInfo;
		itemData.itemUniqueId = itemUniqueId;
		itemData.qty = qty;
		itemData.quality = quality;
		itemData.modLevel = modLevel;
		itemData.minLevel = minLevel;
		itemData.rare = rare;
		itemData.newFlag = newFlag;
		itemData.slotItemInfos = slotItemInfos != null ? (InvItemInfo[])slotItemInfos.Clone() : null;
		return itemData;
	}

	/// <summary>
	/// Adds this item's modifiers into a modifier vector (indexed by UnitAttribModifierEnum).
	/// Equipment grows its flat stat bonuses by 10% per mod level and scales them by quality
	/// (UnitAttrib.qualityMultiTable / QUALITY_DIVISOR, as characters do); other modifiers are added
	/// as they are. With includeSlots the gems in the sockets add their modifiers too.
	/// </summary>
	public void postToModifierVector(int[] modifierVector, bool includeSlots)
	{
		if (itemInfo == null)
		{
			return;
		}
		bool grows = itemInfo.itemClass == InvItemClass.EQUIP;
		int qualityMulti = UnitAttrib.qualityMultiTable[Mathf.Clamp(quality, 0, UnitAttrib.qualityMultiTable.Length - 1)];
		if (itemInfo.unitAttribModifiers != null)
		{
			foreach (UnitAttribModifierInfo modifier in itemInfo.unitAttribModifiers)
			{
				int value = modifier.modifierValue;
				if (grows && isGrowingModifier(modifier.modifierType))
				{
					value = value * (10 + modLevel) / 10 * qualityMulti / UnitAttrib.QUALITY_DIVISOR;
				}
				modifierVector[(int)modifier.modifierType] += value;
			}
		}
		if (includeSlots && slotItemInfos != null)
		{
			foreach (InvItemInfo slotItemInfo in slotItemInfos)
			{
				if (slotItemInfo == null || slotItemInfo.unitAttribModifiers == null)
				{
					continue;
				}
				foreach (UnitAttribModifierInfo modifier in slotItemInfo.unitAttribModifiers)
				{
					modifierVector[(int)modifier.modifierType] += modifier.modifierValue;
				}
			}
		}
	}

	private static bool isGrowingModifier(UnitAttribModifierEnum modifierType)
	{
		switch (modifierType)
		{
			case UnitAttribModifierEnum.HP_MAX_ADD:
			case UnitAttribModifierEnum.MP_MAX_ADD:
			case UnitAttribModifierEnum.SP_MAX_ADD:
			case UnitAttribModifierEnum.PHY_ATK_ADD:
			case UnitAttribModifierEnum.PHY_DEF_ADD:
			case UnitAttribModifierEnum.PHY_MELEE_ATK_ADD:
			case UnitAttribModifierEnum.PHY_RANGE_ATK_ADD:
			case UnitAttribModifierEnum.PHY_MELEE_DEF_ADD:
			case UnitAttribModifierEnum.PHY_RANGE_DEF_ADD:
			case UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD:
			case UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Write order must match LoadSaveString field for field. The item is saved by its info id;
	/// sockets as info ids, 0 for an empty one.
	/// </summary>
	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(itemInfo.itemId);
		serializer.writeLong(!string.IsNullOrEmpty(itemUniqueId) ? long.Parse(itemUniqueId) : 0);
		serializer.writeInt(qty);
		serializer.writeInt(quality);
		serializer.writeInt(modLevel);
		serializer.writeInt(minLevel);
		serializer.writeInt(rare);
		serializer.writeBool(newFlag);
		if (slotItemInfos == null)
		{
			serializer.writeNumArray<int>(null);
		}
		else
		{
			List<int> slotIds = new List<int>(slotItemInfos.Length);
			foreach (InvItemInfo slotItemInfo in slotItemInfos)
			{
				slotIds.Add(slotItemInfo != null ? slotItemInfo.itemId : 0);
			}
			serializer.writeNumArray(slotIds);
		}
	}

	/// <summary>
	/// Read order must match AppendSaveString exactly (no sockets reads back as null). The info is
	/// looked up in Inventory.mainInstance.invItemInfoRes; an unknown id throws only after the whole
	/// record is read.
	/// </summary>
	public void LoadSaveString(SaveDeserializer deserializer)
	{
		int itemId = deserializer.readInt();
		long uniqueId = deserializer.readLong();
		qty = deserializer.readInt();
		quality = deserializer.readInt();
		modLevel = deserializer.readInt();
		minLevel = deserializer.readInt();
		rare = deserializer.readInt();
		newFlag = deserializer.readBool();
		List<int> slotIds = deserializer.readIntList();

		InvItemInfoRes infoRes = Inventory.mainInstance != null ? Inventory.mainInstance.invItemInfoRes : null;
		itemInfo = infoRes != null ? infoRes.getItemInfo(itemId) : null;
		itemUniqueId = uniqueId != 0 ? uniqueId.ToString() : null;
		slotItemInfos = null;
		if (slotIds.Count > 0)
		{
			slotItemInfos = new InvItemInfo[slotIds.Count];
			for (int i = 0; i < slotIds.Count; i++)
			{
				slotItemInfos[i] = (slotIds[i] != 0 && infoRes != null) ? infoRes.getItemInfo(slotIds[i]) : null;
			}
		}
		if (itemInfo == null)
		{
			throw new ApplicationException(string.Format("itemInfo {0} not found", itemId));
		}
		name = itemInfo.name;
	}

	public static InvItemData LoadSaveStringA(SaveDeserializer deserializer)
	{
		InvItemData itemData = newInstance();
		itemData.LoadSaveString(deserializer);
		return itemData;
	}
}
