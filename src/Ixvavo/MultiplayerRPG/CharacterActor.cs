using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// The character's look: its animator, where weapon damage starts, and the slots that show
    /// equipped items.
    /// </summary>
    public class CharacterActor : MonoBehaviour
    {
        public Animator animator;
        public Transform weaponDamageSpawnTransform;
        public CharacterActorEquipmentSlot[] equipmentSlots;

        protected virtual void Awake()
        {
            if (animator == null)
                animator = GetComponent<Animator>();
            if (animator == null)
                animator = gameObject.AddComponent<Animator>();
        }

        /// <summary>
        /// Shows the item in the slot its data names: the secondary one for the second hand, the
        /// primary one otherwise.
        /// </summary>
        public void SetEquipment(CharacterItem item)
        {
            if (item.IsEmpty() || equipmentSlots == null)
                return;
            var slotName = item.EquippedPosition == ItemData.EquipablePosition.Hand2 ? item.Data.secondaryEquipSlotName : item.Data.primaryEquipSlotName;
            foreach (var slot in equipmentSlots)
            {
                if (slot.equipSlotName == slotName)
                    slot.SetEquipItem(item);
            }
        }
    }
}
