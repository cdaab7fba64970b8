/*
 * Renders one quest task as a text line and re-renders whenever the task or its progress value
 * changes, so a parent can set currentProgress and the label follows.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class UIQuestTask : UIUpdatingData
    {
        public QuestTask questTask;
        public int currentProgress;
        public Text labelDescription;
        public bool showCurrentProgress;

        private QuestTask _questTask;
        private int _currentProgress;

        protected override bool IsEmpty()
        {
            return false;
        }

        protected override bool IsDirty()
        {
            // Progress is compared too, so a new count alone makes the widget dirty.
            return !_questTask.Equals(questTask) || _currentProgress != currentProgress;
        }

        protected override void UpdateDirty()
        {
            _questTask = questTask;
            _currentProgress = currentProgress;
        }

        protected override void UpdateData()
        {
            if (labelDescription != null)
            {
                CharacterData targetData = null;
                // Only KillMonster tasks with a target monster produce text; other types leave the
                // label as it was.
                switch (questTask.type)
                {
                    case QuestTask.TaskType.KillMonster:
                        targetData = questTask.targetMonster;
                        if (targetData != null)
                        {
                            // With showCurrentProgress on, a target of 5 at progress 2 reads "Kill
                            // <name> 2/5 Times"; with it off, "Kill <name> 5 Times".
                            labelDescription.text = "Kill " + targetData.characterName
                                + " " + (showCurrentProgress ? currentProgress + "/" : string.Empty)
                                + questTask.targetProgress + " Times";
                        }
                        break;
                }
            }
        }

        protected override void Clear()
        {
            if (labelDescription != null)
                labelDescription.text = string.Empty;
        }
    }
}
