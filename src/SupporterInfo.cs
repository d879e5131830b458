/*
 * Static data for one supporter type, extending the shared character info with a rarity, a default
 * quality, a passive skill name id and two ability sets, one used below max quality and one at or
 * above it. Its IStoreAssetPath members load nothing and report loading as finished and
 * successful.
 */
using UnityEngine;
using System;


[AddComponentMenu("staticRes/SupporterInfo")]
public class SupporterInfo : CharBaseInfo, IStoreAssetPath
{
    [Serializable]
    public class SupporterAbilityInfo
    {
        public CharPrimaryAttrib unitCharPrimaryAttribGain;
        public UnitAttribModifierInfo[] unitAttribModifiers;
        public CharPrimaryAttrib soldierCharPrimaryAttribGain;
        public UnitAttribModifierInfo[] soldierAttribModifiers;
        public UnitAttribModifierInfo[] opponentAttribModifiers;
        public SkillInfo[] supporterSkills;
    }

    public int rare;
    public int defaultQuality;
    public int passiveSkillNameId;

    public SupporterAbilityInfo normalAbility;
    public SupporterAbilityInfo maxQualityAbility;

    public override int DefaultQuality
    {
        get
        {
            return this.defaultQuality; 
        }
    }
    /// <summary>
    /// The cap is min(default + 2, max(3, default)). For example, default 0 gives 2, default 1 or 2
    /// gives 3, and default 4 gives 4.
    /// </summary>
    public override int MaxQuality
    {
        get 
        { 
            return Mathf.Min(this.defaultQuality + 2, Mathf.Max(3, this.defaultQuality)); 
        }
    }


    public Texture2D skillNameGraph
    {
        get { return skillNameGraphRef.getResLoaded(); }
    }

    #region IStoreAssetPath members

    public System.Collections.IEnumerator loadRes()
    {
        yield break;
    }

    public void freeRes()
    {

    }

    public void addLoadResRefCount()
    {

    }

    public bool isLoadResSuccess()
    {
        return true;
    }

    public bool isLoadResFinish()
    {
        return true;
    }

    public bool isLoadResInProgress()
    {
        return false;
    }

    #endregion
}
