/*
 * Lists a character's skills and shows its unspent skill points. When characterSkills is
 * reassigned, UpdateDirty moves the onSkillsUpdated subscription to the new component, and a
 * change to the synced list calls ForceUpdate. UpdateData then destroys and recreates one UISkill
 * per non-empty skill. The skill point label is refreshed after each rebuild and on every
 * UpdateLogic call while a component is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UICharacterSkills : UIUpdatingData
    {
        public CharacterSkills characterSkills;
        public Text labelSkillPoint;
        public UISkill uiSkillPrototype;
        public Transform uiSkillContainer;

        private List<UISkill> skills;
        public List<UISkill> Skills
        {
            get
            {
                if (skills == null)
                    skills = new List<UISkill>();
                return skills;
            }
        }

        private CharacterSkills _characterSkills;

        private void OnDestroy()
        {
            if (_characterSkills != null)
            {
                _characterSkills.onSkillsUpdated -= OnSkillsUpdated;
            }
        }

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            if (characterSkills != null)
                UpdateRealTimeData();
        }

        protected override bool IsEmpty()
        {
            return characterSkills == null;
        }

        protected override bool IsDirty()
        {
            return _characterSkills != characterSkills;
        }

        protected override void UpdateDirty()
        {
            if (_characterSkills != null)
                _characterSkills.onSkillsUpdated -= OnSkillsUpdated;
            if (characterSkills != null)
                characterSkills.onSkillsUpdated += OnSkillsUpdated;
            _characterSkills = characterSkills;
        }

        protected override void UpdateData()
        {
            Clear();
            for (var i = 0; i < characterSkills.Skills.Count; ++i)
            {
                var characterSkill = characterSkills.Skills[i];
                AddSkill(characterSkill);
            }
            // Clear blanked the label, so it is filled again at once instead of waiting for the
            // next UpdateLogic.
            UpdateRealTimeData();
        }

        public void AddSkill(CharacterSkill characterSkill)
        {
            if (!characterSkill.IsEmpty())
            {
                var newGameObject = Instantiate(uiSkillPrototype);
                newGameObject.characterSkill = characterSkill;
                newGameObject.transform.SetParent(uiSkillContainer);
                // SetParent keeps world scale by default, so the local scale is reset to make
                // entries match the container's scale.
                newGameObject.transform.localScale = Vector3.one;
                newGameObject.gameObject.SetActive(true);
                Skills.Add(newGameObject);
            }
        }

        protected override void Clear()
        {
            ClearSkills();
            ClearRealTimeData();
        }

        public virtual void UpdateRealTimeData()
        {
            // Points are read through the handler's status rather than from the skill list, so
            // they are polled instead of driven by list events.
            if (labelSkillPoint != null)
                labelSkillPoint.text = characterSkills.Handler.Status.SkillPoint.ToString("N0");
        }

        public void ClearSkills()
        {
            for (var i = 0; i < Skills.Count; ++i)
            {
                Destroy(Skills[i].gameObject);
            }
            Skills.Clear();
        }

        public void ClearRealTimeData()
        {
            if (labelSkillPoint != null)
                labelSkillPoint.text = string.Empty;
        }

        protected void OnSkillsUpdated(SyncList<CharacterSkill>.Operation op, int itemIndex)
        {
            // The operation and index are ignored, and any change leads to ForceUpdate.
            ForceUpdate();
        }
    }
}
