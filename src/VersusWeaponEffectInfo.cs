using UnityEngine;

//对抗模式武器特效信息
[System.Serializable]
public class VersusWeaponEffectInfo 
{
	// 特效
	public Transform attackEffectOnTargetPrefab;	// 攻击命中目标特效

	//弓箭模型
	public Bullet arrowModelPrefab;
}
