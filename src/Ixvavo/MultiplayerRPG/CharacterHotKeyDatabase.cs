/*
 * Persists one hot-key binding of a character, keyed by character and key id, and converts it to
 * and from the runtime CharacterHotKey. CharacterDatabase uses the conversions when loading a
 * player handler and when saving from one.
 */
using System;
using LiteDB;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public class CharacterHotKeyDatabase : DatabaseSchema, ICharacterHotKey
    {
        public string keyId;
        public string characterId;
        public string activatePotionItemDataName;
        public string activateEquipmentItemId;
        public string activateSkillDataName;

        /// <summary>
        /// Joins with an underscore; for example, characterId c7 and keyId k2 give c7_k2.
        /// </summary>
        public static string CreateId(string characterId, string keyId)
        {
            return characterId + "_" + keyId;
        }

        /// <summary>
        /// Always derived from CharacterId and KeyId. The setter discards its value, so assigning
        /// Id changes nothing.
        /// </summary>
        [BsonId]
        public override string Id
        {
            get { return CreateId(CharacterId, KeyId); }
            set { }
        }

        public string KeyId
        {
            get { return keyId; }
            set { keyId = value; }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public string ActivatePotionItemDataName
        {
            get { return activatePotionItemDataName; }
            set { activatePotionItemDataName = value; }
        }

        public string ActivateEquipmentItemId
        {
            get { return activateEquipmentItemId; }
            set { activateEquipmentItemId = value; }
        }

        public string ActivateSkillDataName
        {
            get { return activateSkillDataName; }
            set { activateSkillDataName = value; }
        }

        /// <summary>
        /// A null record maps to CharacterHotKey.Empty, which CharacterDatabase skips when filling
        /// a handler.
        /// </summary>
        public static CharacterHotKey ConvertToCharacterHotKey(CharacterHotKeyDatabase hotKey)
        {
            if (hotKey == null)
                return CharacterHotKey.Empty;
            return new CharacterHotKey()
            {
                KeyId = hotKey.KeyId,
                CharacterId = hotKey.CharacterId,
                ActivatePotionItemDataName = hotKey.ActivatePotionItemDataName,
                ActivateEquipmentItemId = hotKey.ActivateEquipmentItemId,
                ActivateSkillDataName = hotKey.ActivateSkillDataName
            };
        }

        /// <summary>
        /// The reverse direction returns null for an empty key instead of building an empty record,
        /// so callers check IsEmpty first, as UpdateFromCharacterHandler does.
        /// </summary>
        public static CharacterHotKeyDatabase ConvertFromCharacterHotKey(CharacterHotKey hotKey)
        {
            if (hotKey.IsEmpty())
                return null;
            return new CharacterHotKeyDatabase()
            {
                KeyId = hotKey.KeyId,
                CharacterId = hotKey.CharacterId,
                ActivatePotionItemDataName = hotKey.ActivatePotionItemDataName,
                ActivateEquipmentItemId = hotKey.ActivateEquipmentItemId,
                ActivateSkillDataName = hotKey.ActivateSkillDataName
            };
        }
    }
}
