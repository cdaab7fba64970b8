/*
 * Shows one CharacterSkill through UIUpdatingData's cycle. Each frame IsDirty compares the
 * assigned skill with the one last drawn; on a change the icon and labels are filled from the
 * skill's Data, or cleared when the skill is empty. Clicks, the add-level button and pointer
 * events are handed to the UIInGameController singleton and the local player's character.
 */
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Shows one CharacterSkill; a click selects it (for a hotkey slot), a second click deselects it.
    /// </summary>
    public class UISkill : UIUpdatingData
    {
        public CharacterSkill characterSkill;
        public RawImage iconImage;
        public Text labelTitle;
        public Text labelDescription;
        public Text labelLevel;

        private CharacterSkill _characterSkill;

        /// <summary>
        /// Evaluated again on every read; UpdateData reads it up to four times per redraw.
        /// </summary>
        public SkillData skillData { get { return characterSkill.Data; } }

        protected override bool IsEmpty()
        {
            return characterSkill.IsEmpty();
        }

        protected override bool IsDirty()
        {
            return !_characterSkill.Equals(characterSkill);
        }

        protected override void UpdateDirty()
        {
            // Recording the drawn skill before redrawing stops IsDirty from firing again next
            // frame until characterSkill changes.
            _characterSkill = characterSkill;
        }

        protected override void UpdateData()
        {
            if (iconImage != null)
                iconImage.texture = skillData.iconTexture;
            if (labelTitle != null)
                labelTitle.text = skillData.title;
            if (labelDescription != null)
                labelDescription.text = skillData.description;
            if (labelLevel != null)
                labelLevel.text = characterSkill.level.ToString("N0") + "/" + skillData.MaxLevel.ToString("N0");
        }

        protected override void Clear()
        {
            if (iconImage != null)
                iconImage.texture = null;
            if (labelTitle != null)
                labelTitle.text = string.Empty;
            if (labelDescription != null)
                labelDescription.text = string.Empty;
            if (labelLevel != null)
                labelLevel.text = string.Empty;
        }

        /// <summary>
        /// A second click on the selected skill deselects it; a click on another skill replaces the
        /// selection.
        /// </summary>
        public virtual void OnClick()
        {
            var uiSelectedSkill = UIInGameController.Singleton.SelectedSkill;
            // Compares the skills by Equals rather than comparing the slots, so clicking any slot
            // that holds an equal skill deselects it.
            if (uiSelectedSkill != null && uiSelectedSkill.characterSkill.Equals(characterSkill))
                UIInGameController.Singleton.DestroySelectedIcon();
            else
                UIInGameController.Singleton.SelectSkill(characterSkill);
        }

        public void OnAddLevelClick()
        {
            // Does nothing when no local player character exists.
            if (PlayerCharacterHandler.Me != null)
                PlayerCharacterHandler.Me.Skills.AddSkillLevel(characterSkill.dataName);
        }

        public void OnPointerEnter()
        {
            UIInGameController.Singleton.ShowSkillInfoToolTip(this);
        }

        public void OnPointerExit()
        {
            UIInGameController.Singleton.HideSkillInfoToolTip();
        }
    }
}
