/*
 * Shows one saved character as a selectable card in the lobby and reuses the status display of
 * UICharacterStatus. The icon, class and name are refreshed only when characterDatabase is
 * replaced by a different object. The status values are pushed again on every UpdateLogic call.
 * Clicking the card hands it to the list screen or the create screen, depending on type.
 */
namespace Ixvavo.MultiplayerRPG
{
    public class UICharacterSelection : UICharacterStatus
    {
        public enum Type : int
        {
            LIST_SCENE,
            CREATE_SCENE,
        }

        public Type type;
        public CharacterActor actor;
        public CharacterDatabase characterDatabase;

        private CharacterDatabase _characterDatabase;

        protected override void UpdateLogic()
        {
            base.UpdateLogic();
            if (characterDatabase != null)
                UpdateRealTimeData();
        }

        protected override bool IsEmpty()
        {
            return characterDatabase == null;
        }

        protected override bool IsDirty()
        {
            // Compares by reference, so an equal but separate database object still counts as a
            // change.
            return !ReferenceEquals(_characterDatabase, characterDatabase);
        }

        protected override void UpdateDirty()
        {
            _characterDatabase = characterDatabase;
        }

        protected override void UpdateData()
        {
            if (iconImage != null)
                iconImage.texture = characterDatabase.Data.iconTexture;
            if (labelClassName != null)
                labelClassName.text = characterDatabase.Data.className;
            if (labelCharacterName != null)
                labelCharacterName.text = characterDatabase.CharacterName;
            // Update real time data
            UpdateRealTimeData();
        }

        public override void UpdateRealTimeData()
        {
            // HP and mana are rounded up, so 12.1 current HP shows as 13 and any positive amount
            // below 1 shows as 1.
            UpdateCharacterStatus(characterDatabase.Exp, characterDatabase.StatusPoint, characterDatabase.SkillPoint, UnityEngine.Mathf.CeilToInt(characterDatabase.CurrentHp), UnityEngine.Mathf.CeilToInt(characterDatabase.CurrentMana), characterDatabase.StatusCalculation);
        }

        public void OnSelectClick()
        {
            // Any other type value does nothing.
            switch (type)
            {
                case Type.LIST_SCENE:
                    UILobbyController.Singleton.characterListScene.SelectCharacter(this);
                    break;
                case Type.CREATE_SCENE:
                    UILobbyController.Singleton.characterCreateScene.SelectCharacter(this);
                    break;
            }
        }
    }
}
