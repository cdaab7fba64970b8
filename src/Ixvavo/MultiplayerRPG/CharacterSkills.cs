/*
 * Drives the synced skill list from two sources: the learned skills, seeded from the class data
 * and raised by spending skill points on the server, and the skills granted by equipped items.
 * UpdateEquipmentSkills merges the two by data name, carries each skill's last cast time over from
 * the current synced entry, and writes only the entries that differ. It runs after each
 * server-side level-up and, on the server, whenever the equipment list reports a change. Clients
 * hand synced skill changes to onSkillsUpdated at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// LearnSkills are the class's skills at their learned levels (what is saved); the synced Skills
    /// add the skills of the equipped items on top, at the items' levels.
    /// </summary>
    public class CharacterSkills : CharacterComponent
    {
        public SyncListCharacterSkill skills = new SyncListCharacterSkill();
        public SyncList<CharacterSkill>.SyncListChanged onSkillsUpdated;

        /// <summary>
        /// Created lazily by LearnSkills and not network-synced, so it only holds what was filled
        /// in on this instance.
        /// </summary>
        protected List<CharacterSkill> learnSkills;

        public IList<CharacterSkill> Skills
        {
            get { return skills; }
        }

        public List<CharacterSkill> LearnSkills
        {
            get
            {
                if (learnSkills == null)
                    learnSkills = new List<CharacterSkill>();
                return learnSkills;
            }
        }

        /// <summary>
        /// Returns the first index whose data name matches, or -1 when none does.
        /// </summary>
        public int GetSkillIndexByDataName(string dataName)
        {
            for (var i = 0; i < Skills.Count; ++i)
            {
                if (Skills[i].dataName == dataName)
                    return i;
            }
            return -1;
        }

        public CharacterSkill GetSkillByDataName(string dataName)
        {
            var index = GetSkillIndexByDataName(dataName);
            if (index >= 0)
                return Skills[index];
            // Returns CharacterSkill.Empty rather than null, so callers test IsEmpty().
            return CharacterSkill.Empty;
        }

        public bool IsSkillAvailable(string dataName, out CharacterSkill skill)
        {
            skill = GetSkillByDataName(dataName);
            // A skill that is present but at level 0 or below counts as unavailable. The out value
            // is still filled, and it is Empty when the name is unknown.
            return !skill.IsEmpty() && skill.level >= 1;
        }

        public void UpdateCastTime(string dataName)
        {
            var index = GetSkillIndexByDataName(dataName);
            if (index < 0)
                return;
            var skill = Skills[index];
            // The edited copy is written back by index so the new cast time goes through the
            // synced list. UpdateEquipmentSkills later keeps this value across rebuilds.
            skill.UpdateCastTime();
            Skills[index] = skill;
        }

        public void InitLearnSkills()
        {
            // Clearing first means a repeat call does not duplicate entries, but it also drops any
            // levels added since. With no class data, or with no skills in it, the list stays
            // empty.
            LearnSkills.Clear();
            var classSkills = Handler.Data != null ? Handler.Data.skills : null;
            if (classSkills == null)
                return;
            for (var i = 0; i < classSkills.Length; ++i)
            {
                // Null slots in the class's skill array are skipped.
                if (classSkills[i] != null)
                    LearnSkills.Add(new CharacterSkill(classSkills[i].name));
            }
        }

        /// <summary>
        /// Performs no requirement or point check, and it does not touch the synced list;
        /// UpdateEquipmentSkills has to run afterwards. An existing skill at level 2 with level 3
        /// added becomes 5, and an unknown name is appended at the given level.
        /// </summary>
        public void DoAddSkillLevelWithoutValidate(string dataName, int level)
        {
            for (var i = 0; i < LearnSkills.Count; ++i)
            {
                if (LearnSkills[i].dataName == dataName)
                {
                    var learnSkill = LearnSkills[i];
                    learnSkill.level += level;
                    LearnSkills[i] = learnSkill;
                    return;
                }
            }
            var newSkill = new CharacterSkill(dataName);
            newSkill.level = level;
            LearnSkills.Add(newSkill);
        }

        #region Skill points
        public void AddSkillLevel(string dataName)
        {
            // Called on the client. The level-up itself runs as the server command below.
            CmdAddSkillLevel(dataName);
        }

        /// <summary>
        /// Raises a learned skill by one level when its next level's requirements pass, for that
        /// level's skill points.
        /// </summary>
        [Command]
        protected void CmdAddSkillLevel(string dataName)
        {
            var index = LearnSkills.FindIndex(a => a.dataName == dataName);
            // An unknown skill, or one whose requirements fail, is ignored without spending
            // points.
            if (index < 0 || !LearnSkills[index].IsPassRequirements(Handler.Status, this))
                return;
            // The cost is read before the level is raised. Moving it after
            // DoAddSkillLevelWithoutValidate would read it from the raised skill.
            Handler.Status.SkillPoint -= LearnSkills[index].RequireSkillPoint;
            DoAddSkillLevelWithoutValidate(dataName, 1);
            UpdateEquipmentSkills();
        }
        #endregion

        /// <summary>
        /// Rebuilds Skills in place; an equipped item's skill adds its level to the learned one, and
        /// each skill keeps its last cast time.
        /// </summary>
        public void UpdateEquipmentSkills()
        {
            // Builds into a new list, so LearnSkills itself keeps only learned levels.
            var result = new List<CharacterSkill>(LearnSkills);
            var equipments = Handler.Equipment.Equipments;
            for (var i = 0; i < equipments.Count; ++i)
            {
                var itemData = equipments[i].Data;
                if (itemData == null || itemData.skills == null)
                    continue;
                for (var j = 0; j < itemData.skills.Length; ++j)
                {
                    var itemSkill = itemData.skills[j];
                    if (itemSkill.skill == null)
                        continue;
                    // Equipment levels add onto the same name. Learned level 2 plus an item's
                    // level 1 gives 3. A skill that is not learned, granted at level 1 by two
                    // items, becomes a new entry at level 2.
                    var index = result.FindIndex(a => a.dataName == itemSkill.skill.name);
                    var skill = index >= 0 ? result[index] : new CharacterSkill(itemSkill.skill.name);
                    skill.level += itemSkill.level;
                    if (index >= 0)
                        result[index] = skill;
                    else
                        result.Add(skill);
                }
            }
            for (var i = 0; i < result.Count; ++i)
            {
                var skill = result[i];
                // The old cast time is looked up in Skills before any entry there is overwritten,
                // which happens only in the next loop.
                var oldSkill = GetSkillByDataName(skill.dataName);
                if (!oldSkill.IsEmpty())
                    skill.castedTime = oldSkill.castedTime;
                result[i] = skill;
            }
            // Result order is the learned skills, then new equipment skills in the order found.
            // Only slots whose value differs are set, so unchanged skills cause no list changes.
            for (var i = 0; i < result.Count; ++i)
            {
                var skill = result[i];
                if (i >= Skills.Count)
                    Skills.Add(skill);
                else if (!Skills[i].Equals(skill))
                    Skills[i] = skill;
            }
            // Entries beyond the new count are removed from the end, for example when unequipping
            // takes away a skill that only an item gave.
            while (Skills.Count > result.Count)
                Skills.RemoveAt(Skills.Count - 1);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // The handler is attached when the server starts. It rebuilds the skills whenever the
            // equipment list changes.
            Handler.Equipment.equipments.Callback += SyncEquipmentsChanged;
        }

        private void SyncEquipmentsChanged(SyncList<CharacterItem>.Operation op, int itemIndex)
        {
            // The rebuild writes the synced list, so it only runs where isServer holds.
            if (isServer)
                UpdateEquipmentSkills();
        }

        public override void PreStartClient()
        {
            base.PreStartClient();
            skills.Callback += SyncSkillsChanged;
        }

        private void SyncSkillsChanged(SyncList<CharacterSkill>.Operation op, int itemIndex)
        {
            // Each change is relayed through its own coroutine, as in the quest component.
            StartCoroutine(SyncSkillsChangedRoutine(op, itemIndex));
        }

        private IEnumerator SyncSkillsChangedRoutine(SyncList<CharacterSkill>.Operation op, int itemIndex)
        {
            yield return new WaitForEndOfFrame();
            if (onSkillsUpdated != null)
                onSkillsUpdated.Invoke(op, itemIndex);
        }
    }
}
