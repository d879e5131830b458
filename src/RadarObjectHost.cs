using UnityEngine;

/// <summary>
/// Marks a unit to be shown on the battle radar; Unit disables it when the unit dies and enables
/// it again on revival.
/// </summary>
[AddComponentMenu("unit/RadarObjectHost")]
public class RadarObjectHost : MonoBehaviour
{
}
