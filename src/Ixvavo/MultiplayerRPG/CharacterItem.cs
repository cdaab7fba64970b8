/*
 * Holds one inventory or equipment slot as a serializable struct: item data name, ids, level,
 * amount and equipped position, plus four non-serialized fields for an NPC sale. Stats, limits and
 * requirements are not stored here. They are looked up on each read through Data, which resolves
 * dataName in the config's item map, so those properties depend on the name being present in that
 * map, which IsEmpty tests. SyncListCharacterItem sends every field over the network, the NPC
 * fields included, in a fixed order that DeserializeItem reads back in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public struct CharacterItem : ICharacterItem
    {
        /// <summary>
        /// The default struct has a null dataName, so IsEmpty returns true; its level and amount
        /// are 0, unlike the constructors, which set both to 1.
        /// </summary>
        public static readonly CharacterItem Empty = new CharacterItem();
        /// <summary>
        /// NonSerialized keeps this and the next three fields out of Unity serialization, but
        /// SyncListCharacterItem still writes them to the network.
        /// </summary>
        [System.NonSerialized]
        public bool isHandleByNpc;
        [System.NonSerialized]
        public int npcSellDialogIndex;
        [System.NonSerialized]
        public int npcSellItemIndex;
        [System.NonSerialized]
        public int npcSellPrice;
        public string dataName;
        public string itemId;
        public string playerId;
        public string characterId;
        public int level;
        public int amount;
        public ItemData.EquipablePosition equippedPosition;

        /// <summary>
        /// An empty itemId is left for GenerateIdIfEmpty to fill in later.
        /// </summary>
        public CharacterItem(string dataName)
            : this(dataName, string.Empty)
        {
        }

        public CharacterItem(string dataName, string itemId)
        {
            this.dataName = dataName;
            this.itemId = itemId;
            playerId = string.Empty;
            characterId = string.Empty;
            level = 1;
            amount = 1;
            equippedPosition = ItemData.EquipablePosition.None;
            isHandleByNpc = false;
            npcSellDialogIndex = 0;
            npcSellItemIndex = 0;
            npcSellPrice = 0;
        }

        public string DataName
        {
            get { return dataName; }
            set { dataName = value; }
        }

        public string ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }

        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public int Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        public ItemData.EquipablePosition EquippedPosition
        {
            get { return equippedPosition; }
            set { equippedPosition = value; }
        }

        public int MaxAmount
        {
            get { return Data.maxAmount; }
        }

        public StatusCalculation AddStatus
        {
            // Scales the item's base status by the current Level and is recomputed on every read.
            get { return StatusCalculation.CreateCalculatedStatus(Data.status, Level, Data.equipDamageType); }
        }

        public int RequireLevel
        {
            get { return Data.statusRequire.level; }
        }

        public int RequireStr
        {
            get { return Data.statusRequire.statusStr; }
        }

        public int RequireAgi
        {
            get { return Data.statusRequire.statusAgi; }
        }

        public int RequireInt
        {
            get { return Data.statusRequire.statusInt; }
        }

        /// <summary>
        /// Looked up by name on every access; nothing is cached in the struct.
        /// </summary>
        public ItemData Data
        {
            get { return GameNetworkManagerConfig.GetItemData(DataName); }
        }

        /// <summary>
        /// Because this is a struct, the generated id lands only in this copy; a caller holding it
        /// in a list must write the struct back to keep the id.
        /// </summary>
        public string GenerateIdIfEmpty()
        {
            if (string.IsNullOrEmpty(ItemId))
                ItemId = GlobalNetworkManager.DatabaseHandler.GenerateItemId();
            return ItemId;
        }

        /// <summary>
        /// Adds, then clamps to MaxAmount and returns the surplus. For example, Amount 8, MaxAmount
        /// 10 and IncreaseAmount(5) leave Amount at 10 and return 3.
        /// </summary>
        public int IncreaseAmount(int amount)
        {
            var amountOver = 0;
            Amount += amount;
            if (Amount > MaxAmount)
            {
                amountOver = Amount - MaxAmount;
                Amount = MaxAmount;
            }
            return amountOver;
        }

        /// <summary>
        /// Subtracts, then clamps at zero and returns the shortfall. For example, Amount 2 and
        /// DecreaseAmount(5) leave 0 and return 3.
        /// </summary>
        public int DecreaseAmount(int amount)
        {
            var amountBelow = 0;
            Amount -= amount;
            if (Amount < 0)
            {
                amountBelow = (Amount * -1);
                Amount = 0;
            }
            return amountBelow;
        }

        public bool IsReachMaxAmount()
        {
            return Amount >= MaxAmount;
        }

        /// <summary>
        /// Tests whether this item can be equipped using the character's status minus the stats of
        /// the items that equipping it would take off. Non-empty entries of unEquipItems are summed
        /// and subtracted, and a null or empty list subtracts nothing. Level is compared with
        /// characterStatus.Level, not with the adjusted total. Only Equipment with MaxAmount 1 can
        /// pass.
        /// </summary>
        public bool IsPassRequirements(CharacterStatus characterStatus, List<CharacterItem> unEquipItems)
        {
            var removeStatus = new StatusCalculation();
            if (unEquipItems != null && unEquipItems.Count > 0)
            {
                for (var i = 0; i < unEquipItems.Count; i++)
                {
                    var unEquipItem = unEquipItems[i];
                    if (!unEquipItem.IsEmpty())
                        removeStatus += unEquipItem.AddStatus;
                }
            }
            var totalStatus = characterStatus.StatusCalculation.TotalStatus - removeStatus;
            return Data.type == ItemData.ItemType.Equipment
                && MaxAmount == 1
                && characterStatus.Level >= Data.statusRequire.level
                && totalStatus.statusStr >= Data.statusRequire.statusStr
                && totalStatus.statusAgi >= Data.statusRequire.statusAgi
                && totalStatus.statusInt >= Data.statusRequire.statusInt;
        }

        public bool IsEmpty()
        {
            // True for a null or empty name or for a name absent from the item map; call it before
            // relying on the Data-based properties.
            return string.IsNullOrEmpty(DataName) || !GameNetworkManagerConfig.ItemDataMap.ContainsKey(DataName);
        }
    }

    public class SyncListCharacterItem : SyncListStruct<CharacterItem>
    {
        /// <summary>
        /// The write order must match DeserializeItem. Signed ints are cast to uint for packed
        /// encoding and cast back on read, and the enum goes as a plain int.
        /// </summary>
        public override void SerializeItem(NetworkWriter writer, CharacterItem item)
        {
            writer.Write(item.isHandleByNpc);
            writer.WritePackedUInt32((uint)item.npcSellDialogIndex);
            writer.WritePackedUInt32((uint)item.npcSellItemIndex);
            writer.WritePackedUInt32((uint)item.npcSellPrice);
            writer.Write(item.dataName);
            writer.Write(item.itemId);
            writer.Write(item.playerId);
            writer.Write(item.characterId);
            writer.WritePackedUInt32((uint)item.level);
            writer.WritePackedUInt32((uint)item.amount);
            writer.Write((int)item.equippedPosition);
        }

        public override CharacterItem DeserializeItem(NetworkReader reader)
        {
            return new CharacterItem
            {
                isHandleByNpc = reader.ReadBoolean(),
                npcSellDialogIndex = (int)reader.ReadPackedUInt32(),
                npcSellItemIndex = (int)reader.ReadPackedUInt32(),
                npcSellPrice = (int)reader.ReadPackedUInt32(),
                dataName = reader.ReadString(),
                itemId = reader.ReadString(),
                playerId = reader.ReadString(),
                characterId = reader.ReadString(),
                level = (int)reader.ReadPackedUInt32(),
                amount = (int)reader.ReadPackedUInt32(),
                equippedPosition = (ItemData.EquipablePosition)reader.ReadInt32()
            };
        }
    }
}
