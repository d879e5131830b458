using UnityEngine;

/// <summary>
/// Glow effects of an enhanced / socketed item (InvItemInfo.enhanceEffectInfo), applied by
/// InvItemEnhanceEffectData: the enhance particle shows from mod level 4 and is tinted by
/// modLevelColor[modLevel / 10]; the slots particle shows for socketed rare gems. "OnWeapon" means
/// the particle lives on the weapon model, otherwise it is created on particleBoneName.
/// </summary>
[AddComponentMenu("staticRes/InvItemEnhanceEffectInfo")]
public class InvItemEnhanceEffectInfo : MonoBehaviour
{
	/// <summary>
	/// Tint per 10 mod levels (levels 0-9, 10-19, ... 50-59).
	/// </summary>
	public static Color[] modLevelColor = {
		new Color(1f, 1f, 1f, 1f),
		new Color(0.4f, 1f, 0.4f, 1f),
		new Color(0.4f, 0.6f, 1f, 1f),
		new Color(0.8f, 0.4f, 1f, 1f),
		new Color(1f, 0.6f, 0.2f, 1f),
		new Color(1f, 0.3f, 0.3f, 1f),
	};

	public bool enhanceParticleOnWeapon;
	public bool slotsParticleOnWeapon;
	public string particleBoneName;
	public Transform enhanceParticlePrefab;
	public Transform slotsParticlePrefab;
}
