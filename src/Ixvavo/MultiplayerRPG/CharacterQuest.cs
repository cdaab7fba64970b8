/*
 * Tracks one character's progress through a quest and replicates it. The quest definition is
 * looked up by dataName through GameNetworkManagerConfig on every access. A quest counts as empty
 * when that name is blank or unknown. currentProgresses holds one counter per task of the quest
 * data, and each counter is compared against that task's targetProgress.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public struct CharacterQuest : ICharacterQuest
    {
        public static readonly CharacterQuest Empty = new CharacterQuest();

        public string dataName;
        public string characterId;
        public int clearCount;
        public int[] currentProgresses;
        public bool isClear;

        /// <summary>
        /// Every field is assigned before ClearProgresses runs because C# requires a struct to be
        /// fully assigned before its methods are called; ClearProgresses then allocates zeroed
        /// counters, or leaves null for an unknown quest.
        /// </summary>
        public CharacterQuest(string dataName)
        {
            this.dataName = dataName;
            this.characterId = string.Empty;
            this.clearCount = 0;
            this.currentProgresses = null;
            this.isClear = false;
            this.ClearProgresses();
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

        public QuestData Data
        {
            get { return GameNetworkManagerConfig.GetQuestData(dataName); }
        }

        /// <summary>
        /// Each counter must reach its task's target, e.g. targets [3,5] with progress [3,4] fails
        /// on the second task; this assumes currentProgresses has at least as many entries as the
        /// quest has tasks.
        /// </summary>
        public bool IsPassesAllProgresses()
        {
            if (IsEmpty())
                return false;
            for (var i = 0; i < Data.tasks.Length; ++i)
            {
                if (currentProgresses[i] < Data.tasks[i].targetProgress)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the array rather than zeroing it, so any other holder of the old array keeps
        /// the old counts.
        /// </summary>
        public void ClearProgresses()
        {
            if (!IsEmpty())
                currentProgresses = new int[Data.tasks.Length];
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(dataName) || !GameNetworkManagerConfig.QuestDataMap.ContainsKey(dataName);
        }
    }

    public class SyncListCharacterQuest : SyncListStruct<CharacterQuest>
    {
        public override void SerializeItem(NetworkWriter writer, CharacterQuest item)
        {
            writer.Write(item.dataName);
            writer.Write(item.characterId);
            writer.WritePackedUInt32((uint)item.clearCount);
            // The progress array uses the _WriteArrayInt32_None helper, mirrored by
            // _ReadArrayInt32_None below, so the field order must stay identical on both sides.
            Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, item.currentProgresses);
            writer.Write(item.isClear);
        }

        public override CharacterQuest DeserializeItem(NetworkReader reader)
        {
            var item = new CharacterQuest();
            item.dataName = reader.ReadString();
            item.characterId = reader.ReadString();
            item.clearCount = (int)reader.ReadPackedUInt32();
            item.currentProgresses = Unity.GeneratedNetworkCode._ReadArrayInt32_None(reader);
            item.isClear = reader.ReadBoolean();
            return item;
        }
    }
}
