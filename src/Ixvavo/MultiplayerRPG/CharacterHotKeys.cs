/*
 * Stores a character's hot keys in a network-synchronised list and lets listeners react to its
 * changes. Clients ask the server to set a hot key, and the server either replaces the entry with
 * the same key id or appends a new one. The change syncs back to clients, which pass it to
 * onHotKeysUpdated one end-of-frame later.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterHotKeys : CharacterComponent
    {
        public delegate void CharacterHotKeysEvent(CharacterHotKeys characterHotKeys);

        public SyncListCharacterHotKey hotKeys = new SyncListCharacterHotKey();
        public SyncList<CharacterHotKey>.SyncListChanged onHotKeysUpdated;

        public System.Collections.Generic.IList<CharacterHotKey> HotKeys
        {
            get { return hotKeys; }
        }

        /// <summary>
        /// Linear scan by KeyId that returns -1 when nothing matches, which GetHotKey(int) then
        /// maps to CharacterHotKey.Empty.
        /// </summary>
        public int GetHotKeyIndexById(string keyId)
        {
            for (var i = 0; i < HotKeys.Count; ++i)
            {
                if (HotKeys[i].KeyId.Equals(keyId))
                    return i;
            }
            return -1;
        }

        public CharacterHotKey GetHotKey(int index)
        {
            if (index >= 0 && index < HotKeys.Count)
                return HotKeys[index];
            return CharacterHotKey.Empty;
        }

        public CharacterHotKey GetHotKey(string keyId)
        {
            return GetHotKey(GetHotKeyIndexById(keyId));
        }

        /// <summary>
        /// Ignores empty hot keys and stamps the owner's CharacterId when a PlayerHandler exists.
        /// It then replaces the first entry with the same KeyId, or appends if none matches.
        /// </summary>
        public void DoSetHotKey(CharacterHotKey hotKey)
        {
            if (hotKey.IsEmpty())
                return;
            if (PlayerHandler != null)
                hotKey.CharacterId = PlayerHandler.CharacterId;
            var index = GetHotKeyIndexById(hotKey.KeyId);
            if (index >= 0)
                HotKeys[index] = hotKey;
            else
                HotKeys.Add(hotKey);
        }

        public void SetHotKey(CharacterHotKey hotKey)
        {
            CmdSetHotKey(hotKey);
        }

        /// <summary>
        /// Runs on the server, so the list edit happens where the sync list is authoritative.
        /// </summary>
        [Command]
        void CmdSetHotKey(CharacterHotKey hotKey)
        {
            DoSetHotKey(hotKey);
        }

        public override void PreStartClient()
        {
            base.PreStartClient();
            // Subscribed before the client starts so that later list changes reach the handler.
            hotKeys.Callback += SyncHotKeysChanged;
        }

        private void SyncHotKeysChanged(SyncList<CharacterHotKey>.Operation op, int itemIndex)
        {
            StartCoroutine(SyncHotKeysChangedRoutine(op, itemIndex));
        }

        private System.Collections.IEnumerator SyncHotKeysChangedRoutine(SyncList<CharacterHotKey>.Operation op, int itemIndex)
        {
            // Listeners are notified only at the end of the frame in which the change arrived.
            yield return new WaitForEndOfFrame();
            if (onHotKeysUpdated != null)
                onHotKeysUpdated.Invoke(op, itemIndex);
        }
    }
}
