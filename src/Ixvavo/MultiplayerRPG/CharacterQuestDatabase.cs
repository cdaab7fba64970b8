/*
 * Persists a character's state for one quest (its clear count, progress values and cleared flag)
 * and converts it to and from the runtime CharacterQuest. CharacterDatabase loads these into a
 * handler's quests and rebuilds them from it when saving.
 */
using System;
using LiteDB;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public class CharacterQuestDatabase : DatabaseSchema,
        ICharacterQuest
    {
        public string dataName;
        public string characterId;
        public int clearCount;
        public int[] currentProgresses;
        public bool isClear;

        /// <summary>
        /// Joins with an underscore; for example, c7 and q1 give c7_q1.
        /// </summary>
        public static string CreateId(string characterId, string dataName)
        {
            return characterId + "_" + dataName;
        }

        /// <summary>
        /// Derived from CharacterId and DataName, and the setter ignores its value.
        /// </summary>
        [BsonId]
        public override string Id
        {
            get { return CreateId(CharacterId, DataName); }
            set { }
        }

        public string DataName
        {
            get { return dataName; }
            set { dataName = value; }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public int ClearCount
        {
            get { return clearCount; }
            set { clearCount = value; }
        }

        public int[] CurrentProgresses
        {
            get { return currentProgresses; }
            set { currentProgresses = value; }
        }

        public bool IsClear
        {
            get { return isClear; }
            set { isClear = value; }
        }

        /// <summary>
        /// Null yields CharacterQuest.Empty, which SetupToCharacterHandler skips.
        /// </summary>
        public static CharacterQuest ConvertToCharacterQuest(CharacterQuestDatabase quest)
        {
            if (quest == null)
                return CharacterQuest.Empty;
            return new CharacterQuest()
            {
                DataName = quest.DataName,
                CharacterId = quest.CharacterId,
                ClearCount = quest.ClearCount,
                CurrentProgresses = quest.CurrentProgresses,
                IsClear = quest.IsClear
            };
        }

        /// <summary>
        /// Empty quests return null rather than a record.
        /// </summary>
        public static CharacterQuestDatabase ConvertFromCharacterQuest(CharacterQuest quest)
        {
            if (quest.IsEmpty())
                return null;
            return new CharacterQuestDatabase()
            {
                DataName = quest.DataName,
                CharacterId = quest.CharacterId,
                ClearCount = quest.ClearCount,
                CurrentProgresses = quest.CurrentProgresses,
                IsClear = quest.IsClear
            };
        }
    }
}
