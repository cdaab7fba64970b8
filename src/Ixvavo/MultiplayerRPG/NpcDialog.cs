/*
 * Describes one NPC dialog entry: a talk, shop or quest screen, with menu choices and integer
 * dialog index fields. The quest and shop items are kept as asset references. Paired methods copy
 * the entry while turning those references into names and back, looking the names up in
 * GameNetworkManagerConfig maps.
 */
using System;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public struct NpcDialog
    {
        public enum DialogType
        {
            Talk,
            Shop,
            Quest,
        }

        /// <summary>
        /// A default struct: null strings and arrays, zero indices, and type Talk, because Talk is
        /// the enum's zero value.
        /// </summary>
        public static readonly NpcDialog Empty = new NpcDialog();

        public DialogType type;
        public string title;

        [TextArea(1, 30)]
        [Header("General Talk Dialog")]
        public string message;
        public NpcDialogMenu[] menus;

        [Header("Quest Dialog")]
        public QuestData quest;
        /// <summary>
        /// Not saved by Unity serialization; SetupDataName fills it from the quest asset's name.
        /// </summary>
        [NonSerialized]
        public string questDataName;
        public int questClearedDialogIndex;
        public int questClearDialogIndex;
        public int questInProgressDialogIndex;
        public int acceptQuestDialogIndex;
        public int declineQuestDialogIndex;

        [Header("Shop Dialog")]
        public NpcShop[] sellItems;

        /// <summary>
        /// This is a shallow copy: the menus and sellItems arrays are the same array objects as in
        /// the source, not copies.
        /// </summary>
        public NpcDialog Clone()
        {
            return new NpcDialog
            {
                type = type,
                title = title,
                message = message,
                quest = quest,
                questDataName = questDataName,
                sellItems = sellItems,
                menus = menus,
                questClearedDialogIndex = questClearedDialogIndex,
                questClearDialogIndex = questClearDialogIndex,
                questInProgressDialogIndex = questInProgressDialogIndex,
                acceptQuestDialogIndex = acceptQuestDialogIndex,
                declineQuestDialogIndex = declineQuestDialogIndex,
            };
        }

        public NpcDialog SetupDataName()
        {
            var clone = Clone();
            if (quest != null)
                clone.questDataName = quest.name;
            if (sellItems != null)
            {
                for (var i = 0; i < sellItems.Length; ++i)
                {
                    // Because the clone shares this array with the original, each replaced shop
                    // entry is also visible through the original dialog's sellItems.
                    clone.sellItems[i] = sellItems[i].SetupDataName();
                }
            }
            return clone;
        }

        public NpcDialog SetupDataByDataName()
        {
            var clone = Clone();
            // If the name is empty or not in the map, the clone keeps whatever quest reference it
            // was copied with.
            if (!string.IsNullOrEmpty(questDataName) && GameNetworkManagerConfig.QuestDataMap.ContainsKey(questDataName))
            {
                clone.quest = GameNetworkManagerConfig.QuestDataMap[questDataName];
            }
            if (sellItems != null)
            {
                for (var i = 0; i < sellItems.Length; ++i)
                {
                    clone.sellItems[i] = sellItems[i].SetupDataByDataName();
                }
            }
            return clone;
        }
    }
}
