/*
 * Lists a character's quests, hides finished ones, and feeds a separate detail view for one quest.
 * When characterQuests is reassigned, UpdateDirty moves the onQuestsUpdated subscription to the
 * new component, and a change to the synced list calls ForceUpdate. UpdateData then recreates one
 * UIQuest per non-empty quest and gives each entry a reference to this panel. SetQuestInformation
 * puts a quest into the detail view, and showing the panel resets that view to an empty quest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UICharacterQuests : UIUpdatingData
    {
        public CharacterQuests characterQuests;
        public UIQuest uiQuestInformation;
        public UIQuest uiQuestPrototype;
        public Transform uiQuestContainer;

        private List<UIQuest> quests;
        public List<UIQuest> Quests
        {
            get
            {
                if (quests == null)
                    quests = new List<UIQuest>();
                return quests;
            }
        }

        private CharacterQuests _characterQuests;

        protected override void Awake()
        {
            base.Awake();

            // Add on show listener
            onShow.AddListener(delegate ()
            {
                // Clear quest information on show
                if (uiQuestInformation != null)
                {
                    // Resetting to CharacterQuest.Empty and forcing an update stops a quest picked
                    // while the panel was last open from showing again.
                    uiQuestInformation.characterQuest = CharacterQuest.Empty;
                    uiQuestInformation.ForceUpdate();
                }
            });
        }

        protected override void UpdateLogic() {
            base.UpdateLogic();

            if (Quests.Count == 0)
                return;

            for (var i = 0; i < Quests.Count; ++i)
            {
                var quest = Quests[i];
                // Visibility is recomputed on each UpdateLogic call from the entry's own
                // characterQuest. Cleared quests stay in Quests but are hidden.
                quest.gameObject.SetActive(!quest.characterQuest.IsClear);
            }
        }

        private void OnDestroy()
        {
            if (_characterQuests != null)
            {
                _characterQuests.onQuestsUpdated -= OnQuestsUpdated;
            }
        }

        protected override bool IsEmpty()
        {
            return characterQuests == null;
        }

        protected override bool IsDirty()
        {
            return _characterQuests != characterQuests;
        }

        protected override void UpdateDirty()
        {
            if (_characterQuests != null)
                _characterQuests.onQuestsUpdated -= OnQuestsUpdated;
            if (characterQuests != null)
                characterQuests.onQuestsUpdated += OnQuestsUpdated;
            _characterQuests = characterQuests;
        }

        protected override void UpdateData()
        {
            Clear();
            for (var i = 0; i < characterQuests.Quests.Count; ++i)
            {
                var characterQuest = characterQuests.Quests[i];
                AddQuest(characterQuest);
            }
        }

        public void AddQuest(CharacterQuest characterQuest)
        {
            if (!characterQuest.IsEmpty())
            {
                var newGameObject = Instantiate(uiQuestPrototype);
                newGameObject.characterQuests = this;
                newGameObject.characterQuest = characterQuest;
                newGameObject.transform.SetParent(uiQuestContainer);
                newGameObject.transform.localScale = Vector3.one;
                // Activated even if the quest is already clear. The next UpdateLogic hides it.
                newGameObject.gameObject.SetActive(true);
                Quests.Add(newGameObject);
            }
        }

        protected override void Clear()
        {
            ClearQuest();
        }

        public void ClearQuest()
        {
            for (var i = 0; i < Quests.Count; ++i)
            {
                Destroy(Quests[i].gameObject);
            }
            Quests.Clear();
        }

        /// <summary>
        /// Unlike the reset on show, this does not call ForceUpdate on the detail view.
        /// </summary>
        public void SetQuestInformation(CharacterQuest characterQuest)
        {
            if (uiQuestInformation != null)
                uiQuestInformation.characterQuest = characterQuest;
        }

        protected void OnQuestsUpdated(UnityEngine.Networking.SyncList<CharacterQuest>.Operation op, int itemIndex)
        {
            ForceUpdate();
        }
    }
}
