/*
 * Shows two lists of craft entries for one character: every craftable recipe from the game config,
 * and every craft the character has in progress. When characterCrafts is reassigned, UpdateDirty
 * moves the onCraftItemsUpdated subscription from the old component to the new one and records it
 * in _characterCrafts, so IsDirty stays false until the field changes again. Any change to the
 * synced craft list calls ForceUpdate, and UpdateData destroys every entry and rebuilds both lists
 * from scratch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public partial class UICharacterCrafts : UIUpdatingData
    {
        public CharacterCrafts characterCrafts;
        public UIItemCraft uiCraftablePrototype;
        public Transform uiCraftableContainer;
        public UIItemCraft uiCraftingPrototype;
        public Transform uiCraftingContainer;

        /// <summary>
        /// Entries made under uiCraftableContainer. The list is created on first access, so it can
        /// be used before any setup runs.
        /// </summary>
        private List<UIItemCraft> craftables;
        public List<UIItemCraft> Craftables
        {
            get
            {
                if (craftables == null)
                    craftables = new List<UIItemCraft>();
                return craftables;
            }
        }

        private List<UIItemCraft> craftings;
        public List<UIItemCraft> Craftings
        {
            get
            {
                if (craftings == null)
                    craftings = new List<UIItemCraft>();
                return craftings;
            }
        }

        /// <summary>
        /// The component the event handler is attached to right now. It is compared with
        /// characterCrafts to detect a reassignment, and it is used to unsubscribe later.
        /// </summary>
        private CharacterCrafts _characterCrafts;

        private void OnDestroy()
        {
            // Unsubscribes so the synced list no longer calls back into a destroyed UI.
            if (_characterCrafts != null)
            {
                _characterCrafts.onCraftItemsUpdated -= OnItemCraftsUpdated;
            }
        }

        protected override bool IsEmpty()
        {
            return characterCrafts == null;
        }

        protected override bool IsDirty()
        {
            return _characterCrafts != characterCrafts;
        }

        protected override void UpdateDirty()
        {
            if (_characterCrafts != null)
                _characterCrafts.onCraftItemsUpdated -= OnItemCraftsUpdated;
            if (characterCrafts != null)
                characterCrafts.onCraftItemsUpdated += OnItemCraftsUpdated;
            _characterCrafts = characterCrafts;
        }

        protected override void UpdateData()
        {
            Clear();
            // Add all craftable item into UI
            var itemCraftDataList = GameNetworkManagerConfig.ItemCraftDataMap.ToValuesList();
            for (var i = 0; i < itemCraftDataList.Count; ++i)
            {
                var itemCraftData = itemCraftDataList[i];
                if (itemCraftData == null)
                    continue;

                var id = itemCraftData.name;
                var characterItemCraft = new CharacterItemCraft(id);
                AddItemCraft(characterItemCraft, uiCraftablePrototype, uiCraftableContainer);
            }

            // Add all crafting item into UI
            for (var i = 0; i < characterCrafts.CraftItems.Count; ++i)
            {
                var characterItemCraft = characterCrafts.CraftItems[i];
                AddItemCraft(characterItemCraft, uiCraftingPrototype, uiCraftingContainer);
            }
        }

        public void AddItemCraft(CharacterItemCraft characterItemCraft, UIItemCraft prototype, Transform container)
        {
            // Empty crafts get no entry. The target list is chosen by comparing container with
            // uiCraftingContainer, and any other container, including uiCraftableContainer, goes
            // to Craftables. Passing the crafting container is therefore what marks an entry as in
            // progress.
            if (!characterItemCraft.IsEmpty())
            {
                var newGameObject = Instantiate(prototype);
                newGameObject.characterItemCraft = characterItemCraft;
                newGameObject.transform.SetParent(container);
                // SetParent keeps world scale by default, so the local scale is reset to make
                // entries match the container's scale.
                newGameObject.transform.localScale = Vector3.one;
                newGameObject.gameObject.SetActive(true);
                (container == uiCraftingContainer ? Craftings : Craftables).Add(newGameObject);
            }
        }

        protected override void Clear()
        {
            ClearItemCrafts();
        }

        public void ClearItemCrafts()
        {
            // Unity defers Destroy to the end of the frame, so old entries can stay in the
            // container until then. The lists are emptied at once so the next rebuild starts from
            // nothing.
            for (var i = 0; i < Craftables.Count; ++i)
            {
                Destroy(Craftables[i].gameObject);
            }
            Craftables.Clear();
            for (var i = 0; i < Craftings.Count; ++i)
            {
                Destroy(Craftings[i].gameObject);
            }
            Craftings.Clear();
        }

        protected void OnItemCraftsUpdated(SyncList<CharacterItemCraft>.Operation op, int itemIndex)
        {
            // The operation and index are ignored, and every change to the list goes through
            // ForceUpdate.
            ForceUpdate();
        }
    }
}
