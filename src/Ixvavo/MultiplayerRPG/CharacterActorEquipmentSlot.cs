/*
 * Keeps one equipment slot's visuals in step with its item: a new item swaps the model
 * instantiated under the container, and an empty one restores the default model. Equipping an item
 * with the same data name as the current one leaves the scene untouched.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public class CharacterActorEquipmentSlot
    {
        public string equipSlotName;
        public Transform container;
        public GameObject defaultModel;
        private CharacterItem item;
        private GameObject equippedModel;

        public ItemData itemData
        {
            // Reflects the new item only after SetEquipItem assigns it.
            get { return item.Data; }
        }

        public void SetEquipItem(CharacterItem item)
        {
            if (item.IsEmpty())
            {
                // Destroy equipped model
                DestroyEquipModel();
            }
            else if (this.item.IsEmpty() || !this.item.DataName.Equals(item.DataName))
            {
                this.item = item;
                // Replace the equipment if it's already been equipped
                if (defaultModel != null)
                    defaultModel.SetActive(itemData.equipModel == null);
                if (equippedModel != null)
                    Object.Destroy(equippedModel);
                if (!item.IsEmpty() && itemData.equipModel != null)
                {
                    // Instantiate an equipment and parent to actor
                    equippedModel = Object.Instantiate(itemData.equipModel);
                    equippedModel.transform.SetParent(container);
                    // Zeroed local position and rotation with unit scale seat the model at the
                    // container's origin.
                    equippedModel.transform.localPosition = Vector3.zero;
                    equippedModel.transform.localScale = Vector3.one;
                    equippedModel.transform.localEulerAngles = Vector3.zero;
                    equippedModel.gameObject.SetActive(true);
                }
            }
        }

        public void DestroyEquipModel()
        {
            if (defaultModel != null)
                defaultModel.SetActive(true);
            if (equippedModel != null)
                Object.Destroy(equippedModel);
            // Clearing the item lets the next item, even one with the same data name, be equipped
            // again.
            item = CharacterItem.Empty;
        }
    }
}
