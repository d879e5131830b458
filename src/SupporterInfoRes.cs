/*
 * Holds the supporter info table, indexed by info id minus firstInfoId, which defaults to 3001,
 * and forwards resource handling to each entry. Every asset member walks the array and skips null
 * slots. Success and finish are reported only when all non-null entries report them, and
 * in-progress is reported as soon as any entry does.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("staticRes/SupporterInfoRes")]
public class SupporterInfoRes: MonoBehaviour, IIndexedInfoRes, IStoreAssetPath
{
    private const int FIRST_INFO_ID = 3001;

    public SupporterInfo[] supporterInfoArray;
    public int firstInfoId = FIRST_INFO_ID;

    int IIndexedInfoRes.FirstInfoId
    {
        get { return this.firstInfoId; }
        set { this.firstInfoId = value; }
        
    }

    IIndexedInfo[] IIndexedInfoRes.InfoArray
    {
        get { return this.supporterInfoArray; }
        set 
        {
            // Copying from an IIndexedInfo array into a SupporterInfo array throws
            // InvalidCastException if any element is not a SupporterInfo.
            this.supporterInfoArray = new SupporterInfo[value.Length];
            System.Array.Copy(value, this.supporterInfoArray, value.Length);
        }
    }

    IIndexedInfo IIndexedInfoRes.getInfo(int infoId)
    {
        return this.getSupporterInfo(infoId);
    }

    public SupporterInfo getSupporterInfo(int supporterInfoId)
    {
        // Ids outside the table, such as 3000 or 3001 plus the array length, give null, and
        // SupporterAttrib.LoadSaveString throws on that null.
        if (supporterInfoId < firstInfoId || supporterInfoId - firstInfoId >= supporterInfoArray.Length) { return null; }

        return supporterInfoArray[supporterInfoId - firstInfoId];
    }

    [ContextMenu("Sort supporterInfoArray")]
    public void sortSupporterInfoArray()
    {
        CharBaseInfo.sortInfoArray(this);
    }

    #region IStoreAssetPath members

    public System.Collections.IEnumerator loadRes()
    {
        foreach (SupporterInfo supporterInfo in supporterInfoArray)
        {
            if (supporterInfo != null)
            {
                System.Collections.IEnumerator enumtor = supporterInfo.loadRes();
                // Replays each entry's loader steps in sequence inside this one coroutine, so the
                // caller drives every entry by iterating a single enumerator.
                while (enumtor.MoveNext()) { yield return enumtor.Current; }
            }
        }
    }

    public void freeRes()
    {
        foreach (SupporterInfo info in supporterInfoArray)
        {
            if (info != null)
            {
                info.freeRes();
            }
        }
    }

    public void addLoadResRefCount()
    {
        foreach (SupporterInfo info in supporterInfoArray)
        {
            if (info != null)
            {
                info.addLoadResRefCount();
            }
        }
    }

    public bool isLoadResSuccess()
    {
        foreach (SupporterInfo info in supporterInfoArray)
        {
            if (info != null && !info.isLoadResSuccess()) { return false; }
        }
        return true;
    }

    public bool isLoadResFinish()
    {
        foreach (SupporterInfo info in supporterInfoArray)
        {
            if (info != null && !info.isLoadResFinish()) { return false; }
        }
        return true;
    }

    public bool isLoadResInProgress()
    {
        foreach (SupporterInfo info in supporterInfoArray)
        {
            if (info != null && info.isLoadResInProgress()) { return true; }
        }
        return false;
    }

    #endregion
}
