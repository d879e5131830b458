/*
 * Holds a chest's weighted drop list and picks one entry with probability proportional to its
 * weight.
 */
using System;
using UnityEngine;

[AddComponentMenu("staticRes/ChestInfo")]
public class ChestInfo : MonoBehaviour {
	[Serializable]
    public class ChestItem
    {
        public string comment;
        public int probability;
        public ItemOnFloor itemOnFloorPrefab;
        public SkillInfo skillInfo;
    }

    public ChestItem[] chestItemList;

    public ChestItem randomChestItem()
    {
        int probabilitySum = 0;
        foreach (ChestItem chestItem in chestItemList)
        {
            probabilitySum += chestItem.probability;
        }
        if (probabilitySum <= 0)
        {
            return null;
        }
        // Example: weights 1 and 3 give a sum of 4 and a draw of 0 to 3, where 0 returns the first
        // item and 1 to 3 the second. A zero-weight item is never returned.
        int randomNumber = UnityEngine.Random.Range(0, probabilitySum);
        foreach (ChestItem chestItem in chestItemList)
        {
            randomNumber -= chestItem.probability;
            if (randomNumber < 0)
            {
                return chestItem;
            }
        }
        return null;
    }
}
