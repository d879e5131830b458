/*
 * Each frame, shrinks a health bar to the unit's current-to-max HP ratio by scaling its x size and
 * sliding its x position from the pose recorded in Awake toward emptyPosX.
 */
using UnityEngine;


[AddComponentMenu("unit/UnitHeadHpBar")]
public class UnitHeadHpBar : MonoBehaviour
{
	public UnitAttribCPN unitAttribComponent;
	
	public float emptyPosX;
	
	private Vector3 fullPos;
	private Vector3 fullScale;
	
	void Awake()
	{
		fullPos = transform.localPosition;
		fullScale = transform.localScale;
	}
	
	void Update()
	{
		if(unitAttribComponent == null)
		{
			enabled = false;
			return;
		}
		
		int curHp = unitAttribComponent.CurHp;
		int maxHp = unitAttribComponent.CurAttrib.hpMax;
		
		setHpBar(GuiProgressBar.safeDiv(curHp, maxHp));
	}
	
	public void setHpBar(float hpRatio)
	{
		Vector3 pos = fullPos;
		// With emptyPosX 0 and full x 2, a ratio of 0.5 puts x at 1 and halves the x scale.
		pos.x = Mathf.Lerp(emptyPosX, fullPos.x, hpRatio);
		transform.localPosition = pos;
		
		Vector3 scale = fullScale;
		scale.x = fullScale.x * hpRatio;
		transform.localScale = scale;
	}
}
