/*
 * Stores a counter record keyed by _id, with _type and _charInfoId, that goes through the save
 * serializer. The write and read methods handle the four ints in the same order, so changing one
 * order breaks every existing save, and CompareTo sorts records by _id.
 */
using UnityEngine;

using System;


[Serializable()]
public class AchievementOwnCharSupporter : IComparable<AchievementOwnCharSupporter>, ISaveSerializable
{
	public int _id;
	
    public int _type;
    public int _charInfoId;
    public int _counter;

    /// <summary>
    /// Implemented explicitly, so it can only be called through an ISaveSerializable reference.
    /// </summary>
    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(_id);
		
        serializer.writeInt(_type);
		serializer.writeInt(_charInfoId);
		serializer.writeInt(_counter);
	}
	
	public void LoadSaveString(SaveDeserializer deserializer)
	{
		_id = deserializer.readInt();

        _type = deserializer.readInt();
		_charInfoId = deserializer.readInt();
		_counter = deserializer.readInt();
	}
	
	/// <summary>
	/// Factory for loading a list entry: it builds an empty record and fills it from the
	/// deserializer's current position.
	/// </summary>
	public static AchievementOwnCharSupporter LoadSaveStringA(SaveDeserializer deserializer)
	{
		AchievementOwnCharSupporter achievement = new AchievementOwnCharSupporter();
		achievement.LoadSaveString(deserializer);
		return achievement;
	}
	
	public int CompareTo(AchievementOwnCharSupporter b)
	{
		return _id.CompareTo(b._id);
	}
}
