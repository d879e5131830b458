using UnityEngine;

/// <summary>
/// A general with his soldiers in versus mode (the versus counterpart of Unit); Soldiers are its
/// children. Its strength is its soldier points (SP), from the character's spMax.
/// </summary>
[AddComponentMenu("versus/SoldierGroup")]
public class SoldierGroup : MonoBehaviour
{
	public VersusMain versusMain;
	public CharAttrib charAttrib;

	int curSp = -1;

	public bool IsDead
	{
		get { return CurSp <= 0; }
	}

	public int CurSp
	{
		get
		{
			if (curSp < 0)
			{
				curSp = 0;
				if (charAttrib != null && charAttrib.charInfo != null)
				{
					UnitAttrib attrib = new UnitAttrib();
					charAttrib.calcCurAttrib(attrib, null);
					curSp = attrib.spMax;
				}
			}
			return curSp;
		}
	}
}
