/*
 * Tracks one crafting job as a recipe name plus the server time it started. Completion is derived
 * rather than stored: IsDone compares elapsed server time with the recipe's craftDuration.
 * SyncListCharacterItemCraft sends the two fields in a fixed order.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public struct CharacterItemCraft
    {
        public static readonly CharacterItemCraft Empty = new CharacterItemCraft();
        public string dataName;
        public float startTime;

        /// <summary>
        /// Timing starts at once from the current server time.
        /// </summary>
        public CharacterItemCraft(string dataName)
        {
            this.dataName = dataName;
            startTime = GameNetworkManager.ServerTime;
        }

        public ItemCraftData Data
        {
            get { return GameNetworkManagerConfig.GetItemCraftData(dataName); }
        }

        public bool IsDone()
        {
            return (GameNetworkManager.ServerTime - startTime) >= Data.craftDuration;
        }

        /// <summary>
        /// Finishes the job by moving startTime back exactly one duration, so IsDone turns true
        /// immediately. For example, duration 30 at ServerTime 100 gives startTime 70. This changes
        /// only this struct copy.
        /// </summary>
        public void EndCraft()
        {
            startTime = GameNetworkManager.ServerTime - Data.craftDuration;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(dataName) || !GameNetworkManagerConfig.ItemCraftDataMap.ContainsKey(dataName);
        }
    }

    public class SyncListCharacterItemCraft : SyncListStruct<CharacterItemCraft>
    {
        public override void SerializeItem(NetworkWriter writer, CharacterItemCraft item)
        {
            writer.Write(item.dataName);
            writer.Write(item.startTime);
        }

        public override CharacterItemCraft DeserializeItem(NetworkReader reader)
        {
            return new CharacterItemCraft
            {
                dataName = reader.ReadString(),
                startTime = reader.ReadSingle()
            };
        }
    }
}
