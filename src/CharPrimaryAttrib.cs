/*
 * Four integer character stats with save support; the write and read methods both use the order
 * str, vit, dex, lead.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CharPrimaryAttrib : ISaveSerializable
{
    public const int ATTRIB_COUNT = 4;	// str, vit, dex, lead
    public int str;
    public int vit;
    public int dex;
    public int lead;

    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        serializer.writeInt(str);
        serializer.writeInt(vit);
        serializer.writeInt(dex);
        serializer.writeInt(lead);
    }

    /// <summary>
    /// Indexes the stats in that same order, 0 to 3; any other index returns 0.
    /// </summary>
    public int getAttrib(int a)
    {
        switch (a)
        {
            case 0:
                return this.str;
            case 1:
                return this.vit;
            case 2:
                return this.dex;
            case 3:
                return this.lead;
        }
        return 0;
    }

    /// <summary>
    /// Lets CharAttrib save an all-zero bonus as null.
    /// </summary>
    public bool isAllZero()
    {
        return str == 0 && vit == 0 && dex == 0 && lead == 0;
    }
	
	public static CharPrimaryAttrib LoadSaveStringA(SaveDeserializer deserializer)
	{
		CharPrimaryAttrib r = new CharPrimaryAttrib();
		r.LoadSaveString(deserializer);
		return r;
	}
    
    public void LoadSaveString(SaveDeserializer deserializer)
	{
		this.str = deserializer.readInt();
		this.vit = deserializer.readInt();
		this.dex = deserializer.readInt();
		this.lead = deserializer.readInt();
	}
}
