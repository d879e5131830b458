using UnityEngine;
using System;

/// <summary>
/// Zero in any id field means that condition is not required.
/// </summary>
[System.Serializable]
public class TeammateAttribModifier
{
	public int charUniqueNameId; // char unique info
	public int charUniqueNameId2; // second char unique info to form the team
	public int itemNameId; // required weapon
	public int displayTeamModifierNameId;
	public UnitAttribModifierInfo[] attributeModifiers;
}
