/*
 * A hotkey slot that stores at most one action: a potion by item data name, an equipment item by
 * item id, or a skill by data name. Each SetActivate method clears the other two fields. CanActive
 * and Active check the fields in that same order, so the first non-empty one decides what happens.
 * Both work on PlayerCharacterHandler.Me and do nothing when it is null or dead.
 */
namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// One hotkey slot of a character, keyed by KeyId; an entry without a key id counts as empty,
    /// so a slot with no binding can still be stored to clear it.
    /// </summary>
    public struct CharacterHotKey : ICharacterHotKey
    {
        /// <summary>
        /// The default struct has every field null, so IsEmpty returns true for it.
        /// </summary>
        public static readonly CharacterHotKey Empty = new CharacterHotKey();

        public string keyId;
        public string characterId;
        public string activatePotionItemDataName;
        public string activateEquipmentItemId;
        public string activateSkillDataName;

        public string KeyId
        {
            get { return keyId; }
            set { keyId = value; }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public string ActivatePotionItemDataName
        {
            get { return activatePotionItemDataName; }
            set { activatePotionItemDataName = value; }
        }

        public string ActivateEquipmentItemId
        {
            get { return activateEquipmentItemId; }
            set { activateEquipmentItemId = value; }
        }

        public string ActivateSkillDataName
        {
            get { return activateSkillDataName; }
            set { activateSkillDataName = value; }
        }

        public void SetActivateUsableItem(CharacterItem item)
        {
            SetActivate(item.DataName, string.Empty, string.Empty);
        }

        public void SetActivateEquipment(CharacterItem item)
        {
            SetActivate(string.Empty, item.ItemId, string.Empty);
        }

        public void SetActivateSkill(CharacterSkill skill)
        {
            SetActivate(string.Empty, string.Empty, skill.dataName);
        }

        private void SetActivate(string potionItemDataName, string equipmentItemId, string skillDataName)
        {
            activatePotionItemDataName = potionItemDataName;
            activateEquipmentItemId = equipmentItemId;
            activateSkillDataName = skillDataName;
        }

        /// <summary>
        /// Checked against the local player, who must be alive: the potion is in the inventory, the
        /// equipment is in the inventory (to be equipped), or the skill is learned and cooled down.
        /// </summary>
        public bool CanActive()
        {
            var me = PlayerCharacterHandler.Me;
            if (me == null || me.IsDead() || IsEmpty())
                return false;
            if (!string.IsNullOrEmpty(activatePotionItemDataName))
                return me.Inventory.CountItemByDataName(activatePotionItemDataName) > 0;
            if (!string.IsNullOrEmpty(activateEquipmentItemId))
                return me.Inventory.GetItemIndexById(activateEquipmentItemId) >= 0;
            CharacterSkill skill;
            // The out skill from IsSkillAvailable feeds the CanCast check; a key with no action
            // set falls through to here and returns false.
            return !string.IsNullOrEmpty(activateSkillDataName) && me.Skills.IsSkillAvailable(activateSkillDataName, out skill) && skill.CanCast();
        }

        public void Active()
        {
            if (!CanActive())
                return;
            var me = PlayerCharacterHandler.Me;
            if (!string.IsNullOrEmpty(activatePotionItemDataName))
            {
                // Finds the first stack with that data name, turns its id back into an index, and
                // asks the server through UseItem to use one unit from it.
                me.Inventory.UseItem(me.Inventory.GetItemIndexById(me.Inventory.GetItemByDataName(activatePotionItemDataName).ItemId));
            }
            else if (!string.IsNullOrEmpty(activateEquipmentItemId))
            {
                var index = me.Inventory.GetItemIndexById(activateEquipmentItemId);
                var item = me.Inventory.GetItem(index);
                // The slot comes from the item's data, and CanEquip has the final say. If it
                // refuses, the key does nothing.
                var position = ItemData.FindEquipablePosition(item.Data);
                if (me.Equipment.CanEquip(item, position))
                    me.Equipment.Equip(index, position);
            }
            else
            {
                // Casts at the current target only when that target is a character; otherwise null
                // is passed as the target.
                var castSkill = me.GetComponent<CastSkillCharacterAction>();
                if (castSkill != null)
                    castSkill.RequestAction(activateSkillDataName, me.currentTarget as CharacterHandler);
            }
        }

        public bool IsEmpty()
        {
            // Only keyId decides emptiness, so a key with no action set is not empty.
            return string.IsNullOrEmpty(keyId);
        }
    }
}
