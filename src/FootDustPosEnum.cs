/// <summary>
/// Where FootDustArea places its dust particles.
/// </summary>
public enum FootDustPosEnum
{
	Foot,
	HalfCharacterHeight,
}
