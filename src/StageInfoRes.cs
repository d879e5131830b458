/*
 * Holds the stage table as an array indexed by stageId minus firstStageId, which defaults to 401,
 * and serves lookups both through IIndexedInfoRes and through getStage. StageTryUseInfoRes holds
 * per-stage try-use entries, each with a VIP level and a package.
 */
using UnityEngine;

[AddComponentMenu("staticRes/StageInfo")]
public class StageInfoRes : MonoBehaviour, IIndexedInfoRes
{
    private const int FIRST_STAGE_ID = 401;

    public StageInfo[] stageInfoArray;
    public int firstStageId = FIRST_STAGE_ID;
	public StageTryUseInfoRes stageTryUseInfoRes;

    int IIndexedInfoRes.FirstInfoId
    {
        set { this.firstStageId = value; }
        get { return this.firstStageId; }
    }

    IIndexedInfo[] IIndexedInfoRes.InfoArray
    {
        set
        {
            this.stageInfoArray = new StageInfo [value.Length];
            System.Array.Copy(value, this.stageInfoArray, value.Length);
        }
        get { return this.stageInfoArray; }
    }

    IIndexedInfo IIndexedInfoRes.getInfo(int infoId)
    {
        return this.getStage(infoId);
    }

    public StageInfo getStage(int stageId)
    {
        // Ids out of range give null. For example, with firstStageId 401 and 10 entries, ids 401
        // to 410 map to slots 0 to 9, and 400 or 411 return null.
        if (stageId < firstStageId || stageId - firstStageId >= stageInfoArray.Length) { return null; }

        return stageInfoArray[stageId - firstStageId];
    }

    [ContextMenu("Sort stageInfoArray")]
    public void sortStageInfoArray()
    {
        CharBaseInfo.sortInfoArray(this);
    }
}

public class StageTryUseInfoRes : MonoBehaviour
{
	[System.Serializable]
	public class TryUseData
	{
		public int stageId;
		public int reqVipLevel;
		public ItemCharSupporterPackage itemCharSupporterPackage;
	}
	public TryUseData[] tryUseDataArray;
}
