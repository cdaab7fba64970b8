/*
 * Describes one shop entry, an item and its price. It converts the item reference to its asset
 * name and back through GameNetworkManagerConfig.ItemDataMap.
 */
using System;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public struct NpcShop
    {
        public static readonly NpcShop Empty = new NpcShop();

        public ItemData item;
        /// <summary>
        /// Not saved by Unity serialization; SetupDataName fills it from the item's name.
        /// </summary>
        [NonSerialized]
        public string itemDataName;

        public int price;

        public NpcShop Clone()
        {
            return new NpcShop
            {
                item = item,
                itemDataName = itemDataName,
                price = price,
            };
        }

        public NpcShop SetupDataName()
        {
            var clone = Clone();
            if (item != null)
                clone.itemDataName = item.name;
            return clone;
        }

        public NpcShop SetupDataByDataName()
        {
            var clone = Clone();
            // An empty or unknown name leaves the copied item reference unchanged.
            if (!string.IsNullOrEmpty(itemDataName) && GameNetworkManagerConfig.ItemDataMap.ContainsKey(itemDataName))
            {
                clone.item = GameNetworkManagerConfig.ItemDataMap[itemDataName];
            }
            return clone;
        }
    }
}
