/*
 * Persists one item a character carries or wears, with its level, stack amount and equipped slot,
 * and converts it to and from the runtime CharacterItem. CharacterDatabase keeps inventory and
 * equipment as two separate collections of this same type.
 */
using System;
using LiteDB;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public class CharacterItemDatabase : DatabaseSchema,
        ICharacterItem
    {
        public string dataName;
        public string itemId;
        public string playerId;
        public string characterId;
        public int level;
        public int amount;
        /// <summary>
        /// Read back by SetupToCharacterHandler to choose the slot when re-equipping.
        /// </summary>
        public ItemData.EquipablePosition equippedPosition;

        /// <summary>
        /// Unlike hot keys, quests and skill levels, the key is the item's own ItemId and the
        /// setter writes through, so the key does not include the character id.
        /// </summary>
        [BsonId]
        public override string Id
        {
            get { return ItemId; }
            set { ItemId = value; }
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

        /// <summary>
        /// Null maps to CharacterItem.Empty; otherwise every field is copied one to one.
        /// </summary>
        public static CharacterItem ConvertToCharacterItem(CharacterItemDatabase item)
        {
            if (item == null)
                return CharacterItem.Empty;
            return new CharacterItem()
            {
                DataName = item.DataName,
                ItemId = item.ItemId,
                PlayerId = item.PlayerId,
                CharacterId = item.CharacterId,
                Level = item.Level,
                Amount = item.Amount,
                EquippedPosition = item.EquippedPosition
            };
        }

        /// <summary>
        /// Empty items give null rather than a record, so callers filter with IsEmpty first, as
        /// UpdateFromCharacterHandler does.
        /// </summary>
        public static CharacterItemDatabase ConvertFromCharacterItem(CharacterItem item)
        {
            if (item.IsEmpty())
                return null;
            return new CharacterItemDatabase()
            {
                DataName = item.DataName,
                ItemId = item.ItemId,
                PlayerId = item.PlayerId,
                CharacterId = item.CharacterId,
                Level = item.Level,
                Amount = item.Amount,
                EquippedPosition = item.EquippedPosition
            };
        }
    }
}
