using UnityEngine;

/// <summary>
/// A prize dropped by an opened Chest. A player unit that comes within PICKUP_RADIUS picks it up:
/// the prize skill's heal events heal it and its buff events (and any buff carried by its damage
/// events) are added to it. Unpicked prizes vanish after LIFE_TIME seconds.
/// </summary>
[AddComponentMenu("battle field/ItemOnFloor")]
public class ItemOnFloor : MonoBehaviour
{
	const float PICKUP_RADIUS = 1.5f;
	const float LIFE_TIME = 20f;

	SkillInfo prizeSkillInfo;
	float bornTime = -1f;
	bool picked = false;

	public SkillInfo PrizeSkillInfo
	{
		get { return prizeSkillInfo; }
		set { prizeSkillInfo = value; }
	}

	void Update()
	{
		if (picked)
		{
			return;
		}
		if (bornTime < 0)
		{
			bornTime = Time.time;
		}
		if (Time.time - bornTime > LIFE_TIME)
		{
			picked = true;
			Destroy(gameObject);
			return;
		}
		foreach (Unit unit in Unit.livingUnits)
		{
			if (unit == null || !unit.isPlayer() || unit.unitAttribComponent == null || unit.unitAttribComponent.IsDead)
			{
				continue;
			}
			Vector3 delta = unit.transform.position - transform.position;
			delta.y = 0;
			if (delta.sqrMagnitude <= PICKUP_RADIUS * PICKUP_RADIUS)
			{
				pickUp(unit);
				break;
			}
		}
	}

	void pickUp(Unit unit)
	{
		picked = true;
		if (prizeSkillInfo != null && prizeSkillInfo.events != null)
		{
			foreach (SkillEvent skillEvent in prizeSkillInfo.events)
			{
				if (skillEvent == null)
				{
					continue;
				}
				switch (skillEvent.skillEventType)
				{
				case SkillEventEnum.HEAL_SINGLE:
				case SkillEventEnum.HEAL_MULTIPLE:
					unit.receiveHeal(unit, prizeSkillInfo, skillEvent);
					break;
				default:
					if (skillEvent.paraBuffInfo != null)
					{
						unit.unitAttribComponent.addBuff(skillEvent.paraBuffInfo, true);
					}
					break;
				}
			}
		}
		Destroy(gameObject);
	}
}
