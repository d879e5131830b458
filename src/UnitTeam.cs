/*
 * A list of units that yields the character attributes only of those members whose attribute
 * component is a CharAttribCPN.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitTeam : List<Unit>
{
	public IEnumerable<CharAttrib> enumCharAttrib()
	{
		foreach(Unit teamUnit in this)
		{
			CharAttribCPN charAttribComponent = teamUnit.unitAttribComponent as CharAttribCPN;
			if(charAttribComponent != null)
				yield return charAttribComponent.charAttrib;
		}
	}
}
