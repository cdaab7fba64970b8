/*
 * Displays one character quest: title, description, reward lines and one cloned task widget per
 * quest task. A change of characterQuest rebuilds the labels and task widgets. UpdateLogic copies
 * the latest progress values into the existing task widgets on each run, so counters move without
 * a rebuild. Static details come from questData, which reads the quest's Data. The
 * view-information button hands the quest to the owning UICharacterQuests.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class UIQuest : UIUpdatingData
    {
        public UICharacterQuests characterQuests;
        public CharacterQuest characterQuest;
        public Text labelTitle;
        public Text labelDescription;
        public Text labelRewardExp;
        public Text labelRewardMoney;
        public UIQuestTask taskPrototype;
        public Transform taskContainer;

        /// <summary>
        /// Task widgets in quest task order; position i shows questData.tasks[i].
        /// </summary>
        private List<UIQuestTask> tasks;
        public List<UIQuestTask> Tasks
        {
            get
            {
                if (tasks == null)
                    tasks = new List<UIQuestTask>();
                return tasks;
            }
        }

        /// <summary>
        /// Last quest rendered, compared with Equals to detect a change.
        /// </summary>
        private CharacterQuest _characterQuest;

        public QuestData questData { get { return characterQuest.Data; } }

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            // Set progresses
            if (characterQuest.IsEmpty() || Tasks.Count == 0)
                return;
            // Tasks was read just above, so the backing list exists before the loop uses the field
            // directly.
            for (var i = 0; i < tasks.Count; ++i)
            {
                // Progress is copied only where an entry exists, e.g. with 3 tasks and 2 progress
                // values the third widget keeps its old value.
                if (i < characterQuest.CurrentProgresses.Length)
                {
                    tasks[i].currentProgress = characterQuest.CurrentProgresses[i];
                }
            }
        }

        protected override bool IsEmpty()
        {
            return characterQuest.IsEmpty();
        }

        protected override bool IsDirty()
        {
            return !_characterQuest.Equals(characterQuest);
        }

        protected override void UpdateDirty()
        {
            _characterQuest = characterQuest;
        }

        protected override void UpdateData()
        {
            if (labelTitle != null)
                labelTitle.text = questData.title;
            if (labelDescription != null)
                labelDescription.text = questData.description;
            if (labelRewardExp != null)
                labelRewardExp.text = "Reward Exp: " + questData.rewardExp.ToString("N0");
            if (labelRewardMoney != null)
                labelRewardMoney.text = "Reward Money: " + questData.rewardMoney.ToString("N0");

            // Tasks are rebuilt only when both a container and a prototype are set; otherwise only
            // the labels change.
            if (taskContainer != null && taskPrototype != null)
            {
                ClearTasks();
                for (var i = 0; i < questData.tasks.Length; ++i)
                {
                    var task = questData.tasks[i];
                    // Progress value i is paired with task i by position.
                    AddTask(task, characterQuest.CurrentProgresses[i]);
                }
            }
        }

        public void AddTask(QuestTask questTask, int currentProgress)
        {
            var newTask = Instantiate(taskPrototype);
            newTask.questTask = questTask;
            newTask.currentProgress = currentProgress;
            newTask.transform.SetParent(taskContainer);
            newTask.transform.localScale = Vector3.one;
            newTask.gameObject.SetActive(true);
            // Registered so ClearTasks can destroy it on the next rebuild or Clear.
            Tasks.Add(newTask);
        }

        protected override void Clear()
        {
            ClearTasks();
            if (labelTitle != null)
                labelTitle.text = string.Empty;
            if (labelDescription != null)
                labelDescription.text = string.Empty;
            if (labelRewardExp != null)
                labelRewardExp.text = string.Empty;
            if (labelRewardMoney != null)
                labelRewardMoney.text = string.Empty;
        }

        public void ClearTasks()
        {
            for (var i = 0; i < Tasks.Count; ++i)
            {
                Destroy(Tasks[i].gameObject);
            }
            Tasks.Clear();
        }

        public void OnViewInformationClick()
        {
            // Hands this quest to the owning UICharacterQuests; characterQuests has to be assigned
            // for the click to work.
            characterQuests.SetQuestInformation(characterQuest);
        }
    }
}
