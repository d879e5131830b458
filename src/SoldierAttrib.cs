/*
 * Holds a soldier's combat stats, derives them from primary attributes, level and quality, and
 * applies additive and percentage modifiers on top of a base set.
 */
using UnityEngine;

[System.Serializable]
public class SoldierAttrib
{
	public int	spMax;
	public int 	phyAtkLow;
	public int 	phyAtkHigh;
	public int 	phyDef;
	public int 	critical;
	public int 	orderSpeed;
	
	
	public void resetSafeValue()
	{
		spMax = 1;
		phyAtkLow = 0;
		phyAtkHigh = 0;
		phyDef = 0;
		critical = 0;
		orderSpeed=0;
	}

	public void copyValues(SoldierAttrib src){
		spMax=src.spMax;
		phyAtkLow=src.phyAtkLow;
		phyAtkHigh=src.phyAtkHigh;
		phyDef=src.phyDef;
		critical=src.critical;
		orderSpeed=src.orderSpeed;
	}
	
	public void applyCharLevel(CharPrimaryAttrib primaryAttrib, UnitAttrib initUnitAttrib, int level, int quality)
	{
		// The multipliers are over 20, and each product is formed before the /20 so integer
		// division loses less. Example: lead 10, vit 20 and multiTab 20 give spMax 1000+700 =
		// 1700. A higher level divides critical down: dex 40, multiTab 20 and level 0 give 10.
		int multiTab = UnitAttrib.qualityMultiTable[quality];

		spMax = 1000 + (primaryAttrib.lead*50 + primaryAttrib.vit*10)*multiTab/20;
		// Low and high attack start equal; applyModifier spreads them apart.
		phyAtkLow = phyAtkHigh = 
			(primaryAttrib.str*4 + primaryAttrib.dex*2 + primaryAttrib.lead*10)*multiTab/20;
		phyDef = (primaryAttrib.vit*2 + primaryAttrib.lead*3)*multiTab/20;
		critical = primaryAttrib.dex*25 *multiTab/20/(100+level);
		orderSpeed=100+primaryAttrib.dex*2*multiTab/20;
	} 
		
	public static int attribAddGain(int baseValue, int addValue, int gainValue, int minValue)
	{
		// Floors at minValue both before and after the percentage. Example: base 100, add 20 and
		// gain 50 give 180, while gain -200 gives -120, which is raised to 0.
		int result = baseValue+addValue;
		if( result<minValue )
			result = minValue;
		result = result * (100+gainValue)/100;
		if( result<minValue )
			result = minValue;			
		return result;
	}

	
	public void applyModifier(SoldierAttrib srcAttrib, int[] modifierVector)
	{
		// Reads only srcAttrib, so modifiers apply to base values rather than stacking. spMax
		// keeps a floor of 1, as in resetSafeValue.
		spMax = attribAddGain(srcAttrib.spMax, modifierVector[(int)UnitAttribModifierEnum.SP_MAX_ADD],
			modifierVector[(int)UnitAttribModifierEnum.SP_MAX_GAIN], 1); 
		
		phyAtkLow = attribAddGain(srcAttrib.phyAtkLow,
			modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] +
			modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MIN_ADD],
			modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN], 0);
		phyAtkHigh = attribAddGain(srcAttrib.phyAtkHigh,
			modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD] + 
			modifierVector[(int)UnitAttribModifierEnum.ATK_RANDOM_MAX_ADD],
			modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_GAIN], 0);
		phyDef = attribAddGain(srcAttrib.phyDef,
			modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD],
			modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_GAIN], 0);
		critical = attribAddGain(srcAttrib.critical,
			modifierVector[(int)UnitAttribModifierEnum.CRITICAL_ADD],
			modifierVector[(int)UnitAttribModifierEnum.CRITICAL_GAIN], 0);
		orderSpeed = attribAddGain(srcAttrib.orderSpeed,
			modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_ADD],
			modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_GAIN], 0);
	} 
	
	
	
}
