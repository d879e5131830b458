/*
 * Holds character definitions in an array where the entry at index k has id firstInfoId + k, and
 * exposes that array through IIndexedInfoRes. getCharInfo turns an id into an index with a range
 * check. The loading methods apply the per-character operation to each non-null entry and treat
 * null slots as absent.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("staticRes/CharInfoRes")]
public class CharInfoRes: MonoBehaviour, IIndexedInfoRes, IStoreAssetPath
{
	const int FIRST_INFO_ID = 1001;	//一般地，前1000个勇者ID从1001开始
	public CharInfo[] charInfoArray;	//事先在编辑器Inspector中设定好的勇者数组
	public int firstInfoId = FIRST_INFO_ID;	//勇者id的起始号

    int IIndexedInfoRes.FirstInfoId { get { return firstInfoId; } set { firstInfoId = value; } }
    IIndexedInfo[] IIndexedInfoRes.InfoArray
    {
        get
        {
            return charInfoArray;
        }
        set
        {
            // The setter copies into a new CharInfo array, so each element passed in must be a
            // CharInfo or null, or Array.Copy throws.
            charInfoArray = new CharInfo[value.Length];
            Array.Copy(value, charInfoArray, value.Length);
        }
    }
    IIndexedInfo IIndexedInfoRes.getInfo(int infoId) { return getCharInfo(infoId); }

    //获取指定id的CharInfo
    public CharInfo getCharInfo(int charInfoId)
    {
        // Example with firstInfoId 1001 and three entries: ids 1001 to 1003 map to indices 0 to 2,
        // while 1000 or 1004 return null.
        if (charInfoId < firstInfoId || charInfoId - firstInfoId >= charInfoArray.Length)
        {
			return null;
		}
		return charInfoArray[charInfoId - firstInfoId];
	}

	[ContextMenu("Sort charInfoArray")]
	public void sortCharInfoArray() {
		CharBaseInfo.sortInfoArray(this);
	}

    /// <summary>
    /// Loads characters one after another: the next character's enumerator starts only once the
    /// previous one is exhausted.
    /// </summary>
    public IEnumerator loadRes()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null)
            {
                IEnumerator enumtor = charInfo.loadRes();
                while (enumtor.MoveNext())
                {
                    yield return enumtor.Current;
                }
            }
        }
    }

    public void freeRes()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null)
            {
                charInfo.freeRes();
            }
        }
    }

    public void addLoadResRefCount()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null)
            {
                charInfo.addLoadResRefCount();
            }
        }
    }

    /// <summary>
    /// An empty array, or one holding only null slots, reports success. isLoadResFinish follows the
    /// same rule, while isLoadResInProgress reports true as soon as any entry is loading.
    /// </summary>
    public bool isLoadResSuccess()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null && !charInfo.isLoadResSuccess())
            {
                return false;
            }
        }
        return true;
    }

    public bool isLoadResFinish()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null && !charInfo.isLoadResFinish())
            {
                return false;
            }
        }
        return true;
    }

    public bool isLoadResInProgress()
    {
        foreach (CharInfo charInfo in charInfoArray)
        {
            if (charInfo != null && charInfo.isLoadResInProgress())
            {
                return true;
            }
        }
        return false;
    }
}
