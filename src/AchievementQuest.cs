/*
 * Stores a counter and reward flag for the entry named by _id, saved as three ints.
 * AppendSaveString and LoadSaveString must keep the same field order, and CompareTo orders entries
 * by _id so collections of them can be sorted.
 */
using UnityEngine;

using System;


[Serializable()]
public class AchievementQuest : IComparable<AchievementQuest>, ISaveSerializable
{
	public int _id;
	
	public int _counter;
    public int _gotReward;

    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(_id);

        serializer.writeInt(_counter);
        serializer.writeInt(_gotReward);
	}
	
	public void LoadSaveString(SaveDeserializer deserializer)
	{
		_id = deserializer.readInt();
		
		_counter = deserializer.readInt();
        _gotReward = deserializer.readInt();
	}
	
	/// <summary>
	/// Builds a fresh entry and reads its three ints, moving the deserializer forward by one
	/// record.
	/// </summary>
	public static AchievementQuest LoadSaveStringA(SaveDeserializer deserializer)
	{
		AchievementQuest quest = new AchievementQuest();
		quest.LoadSaveString(deserializer);
		return quest;
	}
	
	public int CompareTo(AchievementQuest b)
	{
		return _id.CompareTo(b._id);
	}
}
