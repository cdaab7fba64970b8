/*
 * Holds crafting settings with no logic: the crafted item and amount, the material item amounts
 * and a duration.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class ItemCraftData : ScriptableObject
    {
        public ItemData craftItem;

        public int amount;

        public ItemAmount[] materialItems;

        public float craftDuration;
    }
}
