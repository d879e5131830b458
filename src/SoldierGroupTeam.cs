/*
 * A team as a list of soldier groups plus a supporter, with helpers over its groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoldierGroupTeam : List<SoldierGroup> {
	public SupporterAttrib teamSupporter;
	
	public IEnumerable<CharAttrib> enumCharAttrib(){
		foreach(SoldierGroup soldierGroup in this){
			yield return soldierGroup.charAttrib;
		}
	}
	
	/// <summary>
	/// Dead groups add nothing; an empty team gives 0.
	/// </summary>
	public int TotalSp {
		get{
			int totalSp=0;
			foreach(SoldierGroup soldierGroup in this){
				if(!soldierGroup.IsDead)
					totalSp+=soldierGroup.CurSp;
			}
			return totalSp;
		}
	}
	
}
