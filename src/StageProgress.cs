/*
 * Holds one stage's saved play statistics and the time its reset becomes available.
 * AppendSaveString and LoadSaveString must keep the same nine-field order, so a field added to one
 * must be added at the same spot in the other. Both CompareStageId and CompareTo order records by
 * stageId.
 */
using UnityEngine;

using System;


[Serializable()]
public class StageProgress : IComparable<StageProgress>, ISaveSerializable
{
	public int stageId;
	public bool forceShow;
	public int playCount;
	public int winCount;
	public int bestClearTime;
	public int bestKoCount;
	public int bestChainCount;
    public int quickPlayCount;
    public DateTime resetStageAvailableTime;

    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(stageId);
		serializer.writeBool(forceShow);
		serializer.writeInt(playCount);
		serializer.writeInt(winCount);
		serializer.writeInt(bestClearTime);
		serializer.writeInt(bestKoCount);
		serializer.writeInt(bestChainCount);
        serializer.writeInt(quickPlayCount);
        serializer.writeDateTimeSec(resetStageAvailableTime);
    }

	public static StageProgress LoadSaveStringA(SaveDeserializer deserializer)
	{
		StageProgress aStageProgress = new StageProgress();
		aStageProgress.LoadSaveString(deserializer);
		return aStageProgress;
	}

	public void LoadSaveString(SaveDeserializer deserializer)
	{
		stageId = deserializer.readInt();
		forceShow = deserializer.readBool();
		playCount = deserializer.readInt();
		winCount = deserializer.readInt();
		bestClearTime = deserializer.readInt();
		bestKoCount = deserializer.readInt();
		bestChainCount = deserializer.readInt();
        quickPlayCount = deserializer.readInt();
        resetStageAvailableTime = deserializer.readDateTimeSec();
    }

	/// <summary>
	/// Has the Comparison&lt;StageProgress&gt; shape, so it can be passed to List.Sort where no
	/// IComparable ordering is used.
	/// </summary>
	public static int CompareStageId(StageProgress a, StageProgress b)
	{
		return a.stageId.CompareTo(b.stageId);
	}

	public int CompareTo(StageProgress b)
	{
		return this.stageId.CompareTo(b.stageId);
	}

    /// <summary>
    /// Sets the reset time relative to local DateTime.Now. For example, 3600 gives one hour from
    /// now, and a negative value gives a time in the past.
    /// </summary>
    public void syncResetStageAvailableTime(long seconds)
    {
        resetStageAvailableTime = DateTime.Now.AddSeconds(seconds);
    }
}
