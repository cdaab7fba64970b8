/*
 * Keeps a character's quests in a network-synced list, finds them by data name, and changes them
 * by copying a quest out, editing the copy and writing it back by index. AddQuest brings a quest
 * in with the owner's character id and a progress array sized to its tasks. IncreaseKillProgresses
 * relies on that sizing, because it reads progress slots by task index. On clients, PreStartClient
 * hooks the list's sync callback, and each change is handed on to onQuestsUpdated at the end of
 * the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterQuests : CharacterComponent
    {
        public SyncListCharacterQuest quests = new SyncListCharacterQuest();
        public SyncList<CharacterQuest>.SyncListChanged onQuestsUpdated;

        public IList<CharacterQuest> Quests
        {
            get { return quests; }
        }

        /// <summary>
        /// Scans in list order and returns the first index whose data name matches. It returns -1
        /// when nothing matches, including when the list is empty.
        /// </summary>
        public int GetQuestIndexByDataName(string dataName)
        {
            for (var i = 0; i < Quests.Count; ++i)
            {
                if (Quests[i].dataName == dataName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A quest the character already has is not added twice.
        /// </summary>
        public void AddQuest(CharacterQuest quest)
        {
            // An empty quest is dropped as well. The duplicate check compares data names only.
            if (quest.IsEmpty() || GetQuestIndexByDataName(quest.dataName) >= 0)
                return;
            if (PlayerHandler != null)
                quest.CharacterId = PlayerHandler.CharacterId;
            // The progress array must have one slot per task, because IncreaseKillProgresses
            // indexes it with the task index. With 3 tasks and a stored array of 2, slot 2 would
            // be out of range, so the array is rebuilt through ClearProgresses.
            if (quest.currentProgresses == null || quest.currentProgresses.Length != quest.Data.tasks.Length)
                quest.ClearProgresses();
            Quests.Add(quest);
        }

        /// <summary>
        /// Kill tasks of the quests in progress count up to their target.
        /// </summary>
        public void IncreaseKillProgresses(string monsterDataName, int amount)
        {
            for (var i = 0; i < Quests.Count; ++i)
            {
                var quest = Quests[i];
                if (quest.IsEmpty() || quest.IsClear)
                    continue;
                var tasks = quest.Data.tasks;
                // The copy gets edited and then assigned back, so the stored quest only changes
                // through the indexed write below, which goes through the synced list.
                var progresses = (int[])quest.currentProgresses.Clone();
                var changed = false;
                for (var j = 0; j < tasks.Length; ++j)
                {
                    var task = tasks[j];
                    // Skips a task when it is not a kill task, has no target, targets another
                    // monster (matched on the target's asset name) or is already at its target.
                    if (task.type != QuestTask.TaskType.KillMonster || task.targetMonster == null || task.targetMonster.name != monsterDataName || progresses[j] >= task.targetProgress)
                        continue;
                    // Progress is capped at the target. For example, progress 8, amount 5 and
                    // target 10 give 10, not 13.
                    progresses[j] = Mathf.Min(progresses[j] + amount, task.targetProgress);
                    changed = true;
                }
                // A quest with no matching task is not written back, so it causes no list change.
                if (!changed)
                    continue;
                quest.currentProgresses = progresses;
                Quests[i] = quest;
            }
        }

        public override void PreStartClient()
        {
            base.PreStartClient();
            quests.Callback += SyncQuestsChanged;
        }

        private void SyncQuestsChanged(SyncList<CharacterQuest>.Operation op, int itemIndex)
        {
            StartCoroutine(SyncQuestsChangedRoutine(op, itemIndex));
        }

        private IEnumerator SyncQuestsChangedRoutine(SyncList<CharacterQuest>.Operation op, int itemIndex)
        {
            // Waits for the end of the current frame, so listeners run after that frame's updates
            // rather than inside the sync callback. Every change starts its own coroutine, so
            // three changes in one frame give three invocations.
            yield return new WaitForEndOfFrame();
            if (onQuestsUpdated != null)
                onQuestsUpdated.Invoke(op, itemIndex);
        }
    }
}
