using UnityEngine;

[AddComponentMenu("staticRes/BuffInfo")]
public class BuffInfo : MonoBehaviour
{
	public UnitAttribModifierEnum modifierType;
	public int modifierValue;
	
	/// <summary>
	/// default less than 0, keep buff until removeBuff or level-end
	/// </summary>
	public float duration;
	public int collisionGroup;
	
	/// <summary>
	/// default 0, can not be cleaned by others or dispeled.
	/// </summary>
	public int cleanLevel;
	public bool keepAtDead;
	
	public Texture2D icon;
	public Transform attachmentPrefab;
	public string attachBoneName;
	
	/// <summary>
	/// Two buffs collide when type and group match and both values have the same sign. Zero counts
	/// as positive, so +0 and +5 collide, while -5 and +5 do not.
	/// </summary>
	public bool isColliding(BuffInfo otherBuffInfo)
	{
		return (modifierType == otherBuffInfo.modifierType) 
			&& (collisionGroup == otherBuffInfo.collisionGroup) 
			&& ((modifierValue >= 0) == (otherBuffInfo.modifierValue >= 0));
	}
}
