/*
 * Maps an attack's pain grade to a hit reaction. getHitData subtracts the defender's resistance
 * from the attacker's grade and returns the first reaction whose grade that result still reaches.
 */
using UnityEngine;

/*
 * 添加不同等级对不同受击等级应用的受击动画
 * 如 横斩会使单挑角色站立状态下产生微硬直的动画，但在跳跃状态中则不产生硬直
 * 大剑重斩则都产生强烈受击画面。
 *  
 */
[System.Serializable]
public sealed class AttackHitData: System.ICloneable{
	
	public string beingHitAnimName = "hitted";
	public int painGrade = 1;
	public float minActionTime = 0.3f;
	public string endAnimName = null;
	public float minEndAnimStartTime = 0.0f;
	public int beingHitLevel = 0;
	
	public float protectPlayerTime = 0.0f;
	public float protectPlayerFromOtherTime = 0.0f;
	public bool protectPlayerAction = false;
	
	public bool playHitGroundEffect;

	/// <summary>
	/// Shallow copy, but every field is a value type or a string, so the copy can be edited without
	/// touching the original.
	/// </summary>
	public object Clone ()
	{
		return this.MemberwiseClone ();
	}
	
	public AttackHitData CloneAttackHitData(){
		return (AttackHitData)this.MemberwiseClone();
	}
}

[AddComponentMenu("staticRes/AttackHitInfo")]
public class AttackHitInfo : MonoBehaviour {
	public AttackHitData[] hitDataArray;		// sorted by grade
	
	public int painGrade = 1;
		
	/// <summary>
	/// A painDef of zero or less returns the first entry without comparing. Otherwise, for example,
	/// painGrade 3 and painDef 1 give 2, and the first entry with painGrade at most 2 is returned;
	/// null if none matches. The strongest match is picked only when entries run from high to low
	/// grade.
	/// </summary>
	public AttackHitData getHitData(int painDef) {
		if (painDef <= 0) {
			return hitDataArray[0];
		}
		
		int effectivePainGrade = painGrade - painDef;
		for (int i = 0; i < hitDataArray.Length; i++) {
			if (effectivePainGrade >= hitDataArray [i].painGrade) {
				return hitDataArray [i];
			}
		}
		return null;
	}
}
