/*
 * Defines one inventory item as a component: its identity, class, textures, stats, effects and the
 * prefabs it equips. Textures are fetched from their inline refs each time they are accessed. The
 * resource methods pass each call on to every non-null ref in changePartPrefabRef, then
 * attachModelPrefabRef, then attachModelPrefabRef2. For the status checks, success and finish need
 * every ref, while in-progress needs only one. changePartPrefabRef must be a non-null array
 * because it is iterated directly.
 */
using UnityEngine;

[AddComponentMenu("staticRes/InvItemInfo")]
public class InvItemInfo : MonoBehaviour, IIndexedInfo, IStoreAssetPath
{
	public int itemId;
	/// <summary>
	/// Exposes itemId to IIndexedInfo. InvItemInfoRes puts the item at index itemId - firstInfoId.
	/// </summary>
	int IIndexedInfo.InfoId {
		get {
			return itemId;
		}
	}

	public InvItemClass itemClass;
	public InvItemSubClass itemSubClass;
	public int itemNameId;
	public int itemDescId;
	public ResourcesLoadedInlineTexture2D iconTextureRef;
	/// <summary>
	/// Calls getResLoaded on every access, so iconTextureRef must be assigned.
	/// </summary>
	public Texture2D iconTexture {
		get {
			return iconTextureRef.getResLoaded();
		}
	}
	public ResourcesLoadedInlineTexture2D nameVTextureRef;
	public Texture2D nameVTexture {
		get {
			return nameVTextureRef.getResLoaded();
		}
	}
	public ResourcesLoadedInlineTexture2D cardGraphicRef;
	public Texture2D cardGraphic {
		get {
			return cardGraphicRef.getResLoaded();
		}
	}

	public int maxQuality;
	public int maxQty = 1;
	public int minLevel;
	public int rare;
	public int kingdomNameId;
	public int maxSlot;

	public InvItemEnhanceEffectInfo enhanceEffectInfo;

    public WeaponType weaponType;
	public AbstractWeaponOnHand weaponModelPrefab;

	public DynLoadedSkinnedMeshRenderer[] changePartPrefabRef;
	public BodyPartEnum changeBodyPart;

	public DynLoadedTransform attachModelPrefabRef;
	public DynLoadedTransform attachModelPrefabRef2;

	public Vector3 longWeaponMarkerOffset;
	public int limitEquipToCharUniqueNameId;
	public string attachBoneName;

	public float itemCoolDown;

	public InvItemSubClass applyItemSubClassMin;
	public InvItemSubClass applyItemSubClassMax;

	public UnitAttribModifierInfo[] unitAttribModifiers;
	public BuffInfo[] buffEffects;
    public ImmediateEffect[] immediateEffects;
	public Transform useParticleEffect;
	public RewardItemRec[] prizeList;

	/// <summary>
	/// Holds 60 entries, each 350 above the one before it.
	/// </summary>
	public static int[] modExpTable = {500, 850, 1200, 1550, 1900, 2250, 2600, 2950, 3300, 3650,
												4000, 4350, 4700, 5050, 5400, 5750, 6100, 6450, 6800, 7150,
												7500, 7850, 8200, 8550, 8900, 9250, 9600, 9950, 10300, 10650,
												11000, 11350, 11700, 12050, 12400, 12750, 13100, 13450, 13800, 14150,
												14500, 14850, 15200, 15550, 15900, 16250, 16600, 16950, 17300, 17650,
												18000, 18350, 18700, 19050, 19400, 19750, 20100, 20450, 20800, 21150 };

	public const int RARE_NAME_GROUP_ID = 1;
	public const int ITEMCLASS_NAME_GROUP_ID = 3;
	public const int ITEMTYPE_NAME_GROUP_ID = 4;
	public const int WEAPON_NAME_GROUP_ID = 5;
	public const int ITEM_NAME_GROUP_ID = 11;

	/// <summary>
	/// Every class except EQUIP counts as a quantity item. For example, EQUIP returns false.
	/// </summary>
	public static bool isQtyItem(InvItemClass itemClass)
	{
		return itemClass != InvItemClass.EQUIP;
	}

	/// <summary>
	/// Steps each ref's enumerator by hand and passes on what it yields, so a coroutine running
	/// this waits through each load in turn rather than running them side by side.
	/// </summary>
	public System.Collections.IEnumerator loadRes()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null)
			{
				System.Collections.IEnumerator loadResEnumtor = partPrefabRef.loadRes();
				while (loadResEnumtor.MoveNext())
				{
					yield return loadResEnumtor.Current;
				}
			}
		}

		if (attachModelPrefabRef != null)
		{
			System.Collections.IEnumerator loadResEnumtor = attachModelPrefabRef.loadRes();
			while (loadResEnumtor.MoveNext())
			{
				yield return loadResEnumtor.Current;
			}
		}

		if (attachModelPrefabRef2 != null)
		{
			System.Collections.IEnumerator loadResEnumtor = attachModelPrefabRef2.loadRes();
			while (loadResEnumtor.MoveNext())
			{
				yield return loadResEnumtor.Current;
			}
		}
	}

	public void freeRes()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null)
			{
				partPrefabRef.freeRes();
			}
		}

		if (attachModelPrefabRef != null)
		{
			attachModelPrefabRef.freeRes();
		}

		if (attachModelPrefabRef2 != null)
		{
			attachModelPrefabRef2.freeRes();
		}
	}

	public void addLoadResRefCount()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null)
			{
				partPrefabRef.addLoadResRefCount();
			}
		}

		if (attachModelPrefabRef != null)
		{
			attachModelPrefabRef.addLoadResRefCount();
		}

		if (attachModelPrefabRef2 != null)
		{
			attachModelPrefabRef2.addLoadResRefCount();
		}
	}

	/// <summary>
	/// Returns false at the first ref that did not succeed. Null refs are skipped, so an item with
	/// no refs counts as successful.
	/// </summary>
	public bool isLoadResSuccess()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null && !partPrefabRef.isLoadResSuccess())
			{
				return false;
			}
		}

		if (attachModelPrefabRef != null && !attachModelPrefabRef.isLoadResSuccess())
		{
			return false;
		}

		if (attachModelPrefabRef2 != null && !attachModelPrefabRef2.isLoadResSuccess())
		{
			return false;
		}

		return true;
	}

	public bool isLoadResFinish()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null && !partPrefabRef.isLoadResFinish())
			{
				return false;
			}
		}

		if (attachModelPrefabRef != null && !attachModelPrefabRef.isLoadResFinish())
		{
			return false;
		}

		if (attachModelPrefabRef2 != null && !attachModelPrefabRef2.isLoadResFinish())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns true as soon as any ref is still loading, and false when there are no refs.
	/// </summary>
	public bool isLoadResInProgress()
	{
		foreach (DynLoadedSkinnedMeshRenderer partPrefabRef in changePartPrefabRef)
		{
			if (partPrefabRef != null && partPrefabRef.isLoadResInProgress())
			{
				return true;
			}
		}

		if (attachModelPrefabRef != null && attachModelPrefabRef.isLoadResInProgress())
		{
			return true;
		}

		if (attachModelPrefabRef2 != null && attachModelPrefabRef2.isLoadResInProgress())
		{
			return true;
		}

		return false;
	}
}
