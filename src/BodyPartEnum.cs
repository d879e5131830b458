/// <summary>
/// Replaceable body part of a unit model; the value indexes UnitPartChanger's parts, whose mesh
/// names are "head", "body", "leg" in this order (UnitPartChanger.BODY_PART_COUNT = 3).
/// </summary>
public enum BodyPartEnum
{
	HEAD,
	BODY,
	LEG,
}
