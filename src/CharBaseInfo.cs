/*
 * Static data shared by characters: ids that refer to name entries, plus lazily loaded texture
 * references exposed as Texture2D properties. sortInfoArray rebuilds an IIndexedInfoRes so that
 * each info sits at index InfoId minus FirstInfoId, which lets lookups by id index straight into
 * the array.
 */
using UnityEngine;
using System;

[AddComponentMenu("staticRes/CharBaseInfo")]
public class CharBaseInfo : MonoBehaviour, IIndexedInfo
{

    public const int ATTRIB_NAME_GROUP_ID = 0;
    public const int KINGDOM_NAME_GROUP_ID = 6;
    public const int CHAR_NAME_GROUP_ID = 7;
    public const int RARE_NAME_GROUP_ID = 1;

	public int charInfoId;
	public int kingdomNameId;	// reference to NameRes
	public int charUniqueNameId;	// reference to NameRes
    public int charNickNameId;
	public ResourcesLoadedInlineTexture2D headIconRef;
	public ResourcesLoadedInlineTexture2D headIconCardRef;
	public ResourcesLoadedInlineTexture2D cardGraphicRef;
	public ResourcesLoadedInlineTexture2D nameVGraphRef;
	public ResourcesLoadedInlineTexture2D nameHGraphRef;
    public ResourcesLoadedInlineTexture2D skillNameGraphRef;

    int IIndexedInfo.InfoId
    {
        get { return this.charInfoId; }
    }

	public Texture2D headIcon
	{
		get { return this.headIconRef.getResLoaded(); }
	}

	public Texture2D headIconCard
	{
		get { return this.headIconCardRef.getResLoaded(); }
	}

	public Texture2D cardGraphic
	{
		get { return this.cardGraphicRef.getResLoaded(); }
	}

	public Texture2D nameVGraph
	{
		get { return this.nameVGraphRef.getResLoaded(); }
	}
	
	public Texture2D nameHGraph
	{
		get { return this.nameHGraphRef.getResLoaded(); }
	}

    public Texture2D skillNameGraph
    {
        get { return this.skillNameGraphRef.getResLoaded(); }
    }

    public virtual int DefaultQuality { get { return 0; } }
    public virtual int MaxQuality { get { return 0; } }

    /// <summary>
    /// Skips nulls, only ever lowers FirstInfoId, and leaves gaps as null. Example: ids 12, 10 and
    /// 15 with FirstInfoId 10 give a six-slot array holding them at 2, 0 and 5. Two different
    /// objects with one id log that id and return, leaving InfoArray unchanged; the same object
    /// listed twice is accepted.
    /// </summary>
    public static void sortInfoArray(IIndexedInfoRes infoRes)
    {
        IIndexedInfo[] infoArray = infoRes.InfoArray;
        int minInfoId = Int32.MaxValue, maxInfoId = Int32.MinValue;
        int count = 0;
        for (int i = 0; i < infoArray.Length; ++i)
        {
            if (infoArray[i] != null)
            {
                minInfoId = Mathf.Min(minInfoId, infoArray[i].InfoId);
                maxInfoId = Mathf.Max(maxInfoId, infoArray[i].InfoId);
                ++count;
            }
        }
        // The bounds stay at their starting values only when there is no non-null entry.
        if (maxInfoId < minInfoId)
            return; //  empty array

        if (minInfoId < infoRes.FirstInfoId)
            infoRes.FirstInfoId = minInfoId;

        IIndexedInfo[] newInfoArray = new IIndexedInfo[maxInfoId - infoRes.FirstInfoId + 1];
        for (int i = 0; i < infoArray.Length; ++i)
        {
            if (infoArray[i] == null)
                continue;

            int pos = infoArray[i].InfoId - infoRes.FirstInfoId;
            if (newInfoArray[pos] != null && !System.Object.ReferenceEquals(newInfoArray[pos], infoArray[i]))
            {
                Debug.Log("duplicated infoId " + infoArray[i].InfoId);
                return;
            }
            newInfoArray[pos] = infoArray[i];
        }

        infoRes.InfoArray = newInfoArray;
    }

}
