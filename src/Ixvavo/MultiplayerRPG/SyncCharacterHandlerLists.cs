/*
 * Keeps client copies of a character's synced lists as long as the server's. Each list's count is
 * sent by RPC, and clients pad shorter lists with Empty entries. Every server element is then
 * marked dirty so that its value is sent again. Server instances join the static UpdatingClients
 * list in OnStartServer and leave it in OnDestroy. A local player on a pure client asks via
 * CmdNeedUpdate, and the server then resyncs every registered character, not only the requester's.
 * Quests and hotkeys are included only when PlayerHandler is not null.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class SyncCharacterHandlerLists : CharacterComponent
    {
        /// <summary>
        /// Shared by all instances in the process; only server-started instances are added to it.
        /// </summary>
        public static readonly List<SyncCharacterHandlerLists> UpdatingClients = new List<SyncCharacterHandlerLists>();
        /// <summary>
        /// Set only in OnStartServer, so UpdateSyncLists does nothing on an instance that was never
        /// started on the server.
        /// </summary>
        protected bool isReadyToSyncLists = false;

        public override void OnStartServer()
        {
            base.OnStartServer();
            isReadyToSyncLists = true;
            // Only server-side instances are registered, also on a server with no local client, so
            // a command handler run on the server walks the server's copies.
            if (isServer)
                UpdatingClients.Add(this);
        }

        private void OnDestroy()
        {
            UpdatingClients.Remove(this);
        }

        /// <summary>
        /// A host already holds the server's lists, so only a client that is not also the server
        /// asks for a resync.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            if (!isServer)
                CmdNeedUpdate();
        }

        protected void UpdateSyncLists()
        {
            if (!isReadyToSyncLists) return;
            UpdateSyncListsLogic();
        }

        /// <summary>
        /// The size RPCs are issued before any element is marked dirty, so clients are told to pad
        /// their lists ahead of the element updates.
        /// </summary>
        protected void UpdateSyncListsLogic()
        {
            // Make Size to SyncList
            if (!isServer)
                return;
            // SyncList buffs
            RpcSyncBuffsSize(Handler.Status.Buffs.Count);
            // SyncList skills
            RpcSyncSkillsSize(Handler.Skills.skills.Count);
            // SyncList items
            RpcSyncItemsSize(Handler.Inventory.items.Count);
            // SyncList equipments
            RpcSyncEquipmentsSize(Handler.Equipment.equipments.Count);

            // Update item to fit with others clients
            for (int i = 0; i < Handler.Status.buffs.Count; ++i)
            {
                // Dirty(i) marks index i as changed, so the SyncList sends that element again even
                // though its value is unchanged.
                Handler.Status.buffs.Dirty(i);
            }
            for (int i = 0; i < Handler.Skills.skills.Count; ++i)
            {
                Handler.Skills.skills.Dirty(i);
            }
            for (int i = 0; i < Handler.Inventory.items.Count; ++i)
            {
                Handler.Inventory.items.Dirty(i);
            }
            for (int i = 0; i < Handler.Equipment.equipments.Count; ++i)
            {
                Handler.Equipment.equipments.Dirty(i);
            }

            if (PlayerHandler != null)
            {
                // SyncList quests
                RpcSyncQuestsSize(PlayerHandler.Quests.quests.Count);
                // SyncList hotkeys
                RpcSyncHotKeysSize(PlayerHandler.HotKeys.hotKeys.Count);

                // Update item to fit with others clients
                for (int i = 0; i < PlayerHandler.Quests.quests.Count; ++i)
                {
                    PlayerHandler.Quests.quests.Dirty(i);
                }
                for (int i = 0; i < PlayerHandler.HotKeys.hotKeys.Count; ++i)
                {
                    PlayerHandler.HotKeys.hotKeys.Dirty(i);
                }
            }
        }

        /// <summary>
        /// Runs on the server when a client's local player starts and resyncs every registered
        /// character, skipping null entries.
        /// </summary>
        [Command]
        void CmdNeedUpdate()
        {
            for (int i = 0; i < UpdatingClients.Count; ++i)
            {
                SyncCharacterHandlerLists updatingSyncList = UpdatingClients[i];
                if (updatingSyncList != null)
                    updatingSyncList.UpdateSyncLists();
            }
        }

        /// <summary>
        /// Only pads: a client list of 2 with size 5 gets three Empty buffs, and a list already at
        /// or above size is left as it is.
        /// </summary>
        [ClientRpc]
        void RpcSyncBuffsSize(int size)
        {
            while (Handler.Status.buffs.Count < size)
            {
                Handler.Status.buffs.AddInternal(CharacterBuff.Empty);
            }
        }

        /// <summary>
        /// The other size RPCs pad skills, items, equipment, quests and hotkeys the same way; the
        /// quest and hotkey ones need PlayerHandler on the client.
        /// </summary>
        [ClientRpc]
        void RpcSyncSkillsSize(int size)
        {
            while (Handler.Skills.skills.Count < size)
            {
                Handler.Skills.skills.AddInternal(CharacterSkill.Empty);
            }
        }

        [ClientRpc]
        void RpcSyncItemsSize(int size)
        {
            while (Handler.Inventory.items.Count < size)
            {
                Handler.Inventory.items.AddInternal(CharacterItem.Empty);
            }
        }

        [ClientRpc]
        void RpcSyncEquipmentsSize(int size)
        {
            while (Handler.Equipment.equipments.Count < size)
            {
                Handler.Equipment.equipments.AddInternal(CharacterItem.Empty);
            }
        }

        [ClientRpc]
        void RpcSyncQuestsSize(int size)
        {
            while (PlayerHandler.Quests.quests.Count < size)
            {
                PlayerHandler.Quests.quests.AddInternal(CharacterQuest.Empty);
            }
        }

        [ClientRpc]
        void RpcSyncHotKeysSize(int size)
        {
            while (PlayerHandler.HotKeys.hotKeys.Count < size)
            {
                PlayerHandler.HotKeys.hotKeys.AddInternal(CharacterHotKey.Empty);
            }
        }
    }
}
