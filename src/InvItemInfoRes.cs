/*
 * Holds the item table as an array indexed by itemId minus firstInfoId. Through IIndexedInfoRes,
 * shared code such as CharBaseInfo.sortInfoArray can read and replace the array and its starting
 * id. The resource methods pass each call on to every non-null item in array order.
 */
using UnityEngine;

[AddComponentMenu("staticRes/InvItemInfoRes")]
public class InvItemInfoRes : MonoBehaviour, IIndexedInfoRes, IStoreAssetPath
{
	public InvItemInfo[] itemInfoArray;
	public int firstInfoId = 4001;

	private const int FIRST_INFO_ID = 4001;

	int IIndexedInfoRes.FirstInfoId {
		get {
			return firstInfoId;
		}
		set {
			firstInfoId = value;
		}
	}

	/// <summary>
	/// The getter returns the live array. The setter copies into a new InvItemInfo array, and
	/// Array.Copy throws if an element is neither an InvItemInfo nor null.
	/// </summary>
	IIndexedInfo[] IIndexedInfoRes.InfoArray {
		get {
			return itemInfoArray;
		}
		set {
			itemInfoArray = new InvItemInfo[value.Length];
			System.Array.Copy(value, itemInfoArray, value.Length);
		}
	}

	IIndexedInfo IIndexedInfoRes.getInfo(int infoId) {
		return getItemInfo(infoId);
	}

	/// <summary>
	/// With firstInfoId 4001, id 4003 maps to index 2. Ids below 4001, or at or beyond 4001 plus
	/// the array length, return null instead of throwing.
	/// </summary>
	public InvItemInfo getItemInfo(int itemId)
	{
		if (itemId < firstInfoId || itemId - firstInfoId >= itemInfoArray.Length)
		{
			return null;
		}

		return itemInfoArray[itemId - firstInfoId];
	}

	[ContextMenu("Sort itemInfoArray")]
	public void sortItemInfoArray()
	{
		CharBaseInfo.sortInfoArray(this);
	}

	/// <summary>
	/// Runs each item's loadRes in turn within the caller's coroutine.
	/// </summary>
	public System.Collections.IEnumerator loadRes()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null)
			{
				System.Collections.IEnumerator enumtor = itemInfo.loadRes();
				while (enumtor.MoveNext())
				{
					yield return enumtor.Current;
				}
			}
		}
	}

	public void freeRes()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null)
			{
				itemInfo.freeRes();
			}
		}
	}

	public void addLoadResRefCount()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null)
			{
				itemInfo.addLoadResRefCount();
			}
		}
	}

	/// <summary>
	/// Null entries are skipped, so only non-null items have to report success.
	/// </summary>
	public bool isLoadResSuccess()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null && !itemInfo.isLoadResSuccess())
			{
				return false;
			}
		}

		return true;
	}

	public bool isLoadResFinish()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null && !itemInfo.isLoadResFinish())
			{
				return false;
			}
		}

		return true;
	}

	public bool isLoadResInProgress()
	{
		foreach (InvItemInfo itemInfo in itemInfoArray)
		{
			if (itemInfo != null && itemInfo.isLoadResInProgress())
			{
				return true;
			}
		}

		return false;
	}
}
