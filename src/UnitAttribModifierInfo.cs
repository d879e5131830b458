/*
 * Pairs a modifier type with its value, and pairs buff data with an expiry time and an optional
 * attached Transform.
 */
using System;
using UnityEngine;

#region buff

[Serializable]
public class UnitAttribModifierInfo
{
    public UnitAttribModifierEnum modifierType;
    public int modifierValue;
}

[Serializable]
public class Buff
{
    public BuffInfo buffInfo;
    public float expireTime;
    public Transform attachment;

    /// <summary>
    /// Ranks buffs by the absolute modifierValue first and by expireTime only on a tie.
    /// </summary>
    public int CompareTo(BuffInfo otherBuffInfo, float otherExpireTime)
    {
        int result = Mathf.Abs(this.buffInfo.modifierValue).CompareTo(Mathf.Abs(otherBuffInfo.modifierValue));
        if (result != 0) return result;
        return this.expireTime.CompareTo(otherExpireTime);
    }

}

#endregion
