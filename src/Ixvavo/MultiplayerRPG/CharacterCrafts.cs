/*
 * Holds a character's craft entries in a network-synced list and forwards each client-side change
 * to onCraftItemsUpdated. PreStartClient attaches the list hook. Each change is delayed to the end
 * of the frame before the callback runs, and the callback receives the same operation and index
 * the hook got.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterCrafts : CharacterComponent
    {
        public SyncListCharacterItemCraft craftItems = new SyncListCharacterItemCraft();
        public SyncList<CharacterItemCraft>.SyncListChanged onCraftItemsUpdated;

        public IList<CharacterItemCraft> CraftItems
        {
            get { return craftItems; }
        }

        public override void PreStartClient()
        {
            base.PreStartClient();
            craftItems.Callback += SyncCraftItemsChanged;
        }

        private void SyncCraftItemsChanged(SyncList<CharacterItemCraft>.Operation op, int itemIndex)
        {
            StartCoroutine(SyncCraftItemsChangedRoutine(op, itemIndex));
        }

        private IEnumerator SyncCraftItemsChangedRoutine(SyncList<CharacterItemCraft>.Operation op, int itemIndex)
        {
            yield return new WaitForEndOfFrame();
            if (onCraftItemsUpdated != null)
                onCraftItemsUpdated.Invoke(op, itemIndex);
        }
    }
}
