/*
 * Stores one learned skill's level for a character, keyed by character id and skill data name;
 * CharacterDatabase builds these from the handler's learned skills.
 */
using System;
using LiteDB;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public class CharacterSkillLevelDatabase : DatabaseSchema
    {
        public string characterId;
        public string dataName;
        public int level;

        public static string CreateId(string characterId, string dataName)
        {
            return characterId + "_" + dataName;
        }

        /// <summary>
        /// Derived like the other per-character keys (c7 and s3 give c7_s3), and the setter
        /// discards its value.
        /// </summary>
        [BsonId]
        public override string Id
        {
            get { return CreateId(characterId, dataName); }
            set { }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public string DataName
        {
            get { return dataName; }
            set { dataName = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }
    }
}
