/*
 * Shows the player's existing characters as selectable entries, previews the chosen one in the
 * lobby with its equipment, and deletes characters. LoadCharacters builds the entries from
 * PlayerDatabase.me.Characters and keys them by CharacterId in SelectableCharacters.
 * SelectCharacter spawns or reveals the preview actor and records the choice as
 * selectedCharacterId. Deletion splits by host type: an MMO host asks the login network manager
 * and waits for its deleted event, while a Multiplayer host deletes locally and then saves the
 * offline player. Both paths end in DeleteCharacterById, which removes the record, the entry and
 * its actor and then selects the first remaining entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class UICharacterListScene : MonoBehaviour
    {
        public UICharacterSelection characterSelectionPrefab;
        public Transform characterListContainer;

        /// <summary>
        /// Keyed by CharacterId so the deletion callback, which receives only an id, can find the
        /// matching UI entry.
        /// </summary>
        private Dictionary<string, UICharacterSelection> selectableCharacters;
        /// <summary>
        /// Holds every preview actor spawned by this screen; they are all hidden on each selection
        /// and destroyed by CleanActors.
        /// </summary>
        private List<CharacterActor> characterActors;

        public UICharacterSelection selectedCharacter { get; private set; }

        public Dictionary<string, UICharacterSelection> SelectableCharacters
        {
            get
            {
                if (selectableCharacters == null)
                    selectableCharacters = new Dictionary<string, UICharacterSelection>();
                return selectableCharacters;
            }
        }

        public List<CharacterActor> CharacterActors
        {
            get
            {
                if (characterActors == null)
                    characterActors = new List<CharacterActor>();
                return characterActors;
            }
        }

        public virtual void OnCreateCharacterClick()
        {
            // Only changes the lobby scene state; nothing in this class builds the creation
            // screen.
            UILobbyController.Singleton.sceneState = UILobbyController.SceneState.CharacterCreate;
        }

        /// <summary>
        /// Host types other than MMO and Multiplayer delete nothing.
        /// </summary>
        public virtual void OnConfirmDeleteCharacterClick()
        {
            switch (GlobalNetworkManager.Singleton.hostType)
            {
                case HostType.MMO:
                    DeleteOnlineCharacter();
                    break;
                case HostType.Multiplayer:
                    DeleteOfflineCharacter();
                    break;
            }
        }

        public virtual void DeleteOnlineCharacter()
        {
            if (selectedCharacter != null)
            {
                // The local record is removed only when the deleted event arrives, using the id
                // that the event carries rather than the current selection.
                LoginNetworkManager.Events.onClientCharacterDeleted += OnClientCharacterDeletedCallback;
                LoginNetworkManager.Singleton.DeleteMMOCharacter(selectedCharacter.characterDatabase.CharacterId);
            }
        }

        protected virtual void OnClientCharacterDeletedCallback(string characterId)
        {
            LoginNetworkManager.Events.onClientCharacterDeleted -= OnClientCharacterDeletedCallback;
            DeleteCharacterById(characterId);
        }

        /// <summary>
        /// The record is removed before SaveOfflinePlayer runs, so the saved data no longer
        /// contains it.
        /// </summary>
        public virtual void DeleteOfflineCharacter()
        {
            if (selectedCharacter != null)
            {
                var characterId = selectedCharacter.characterDatabase.CharacterId;
                DeleteCharacterById(characterId);
                LoginNetworkManager.Singleton.SaveOfflinePlayer();
            }
        }

        /// <summary>
        /// Removes the record from the player's characters even when no UI entry exists for that
        /// id. When an entry exists, its preview actor and UI object are destroyed, and selection
        /// moves to the first value that ToValuesList returns, or to null when none remain.
        /// Example: deleting the only character empties the dictionary, so SelectCharacter(null)
        /// hides every preview.
        /// </summary>
        public virtual void DeleteCharacterById(string characterId)
        {
            var characters = PlayerDatabase.me.Characters;
            characters.Remove(characterId);
            UICharacterSelection characterSelection = null;
            if (SelectableCharacters.TryGetValue(characterId, out characterSelection))
            {
                // The destroyed actor stays in CharacterActors, but once destroyed it compares
                // equal to null under Unity's overloaded check, so the hide and clean loops skip
                // it.
                if (characterSelection.actor != null)
                {
                    var characterActor = characterSelection.actor;
                    Destroy(characterActor.gameObject);
                }
                SelectableCharacters.Remove(characterId);
                Destroy(characterSelection.gameObject);
                var selectableCharactersList = SelectableCharacters.ToValuesList();
                if (selectableCharactersList.Count > 0 && selectableCharactersList[0] != null)
                    SelectCharacter(selectableCharactersList[0]);
                else
                    SelectCharacter(null);
            }
        }

        /// <summary>
        /// Hides all previews, then handles the passed entry only if it is still a current entry
        /// and its data is still among the player's characters; a passing entry is recorded as
        /// selectedCharacterId, which LoadCharacters uses to restore the choice. selectedCharacter
        /// is assigned before the check, so a rejected entry still becomes selectedCharacter but
        /// shows nothing. A cached actor is reactivated; otherwise the prefab is instantiated,
        /// dressed in each equipped item, given a lobby animator controller, placed at the spawn
        /// point and cached.
        /// </summary>
        public virtual void SelectCharacter(UICharacterSelection characterSelection)
        {
            var characters = PlayerDatabase.me.Characters;
            // Clean selecting characters
            for (int i = 0; i < CharacterActors.Count; ++i)
            {
                var obj = CharacterActors[i];
                if (obj != null)
                    obj.gameObject.SetActive(false);
            }
            // Show seleted character
            selectedCharacter = characterSelection;
            // Both ContainsValue calls scan their collections linearly.
            if (selectedCharacter != null && SelectableCharacters.ContainsValue(selectedCharacter) && characters.ContainsValue(selectedCharacter.characterDatabase))
            {
                var characterDatabase = selectedCharacter.characterDatabase;
                PlayerDatabase.me.selectedCharacterId = selectedCharacter.characterDatabase.CharacterId;
                var dataName = characterDatabase.DataName;
                var characterData = GameNetworkManagerConfig.CharacterDataMap[dataName];
                if (selectedCharacter.actor != null)
                {
                    selectedCharacter.actor.gameObject.SetActive(true);
                    return;
                }
                var actor = Instantiate<CharacterActor>(characterData.actor);
                // Instantiate equipments
                foreach (var characterItemDatabase in characterDatabase.Equipments.Values)
                {
                    var characterItem = CharacterItemDatabase.ConvertToCharacterItem(characterItemDatabase);
                    actor.SetEquipment(characterItem);
                }
                // Add lobby character animator controller
                var animatorController = actor.gameObject.AddComponent<LobbyCharacterAnimatorController>();
                animatorController.Init(characterData.name, actor);
                // Setup lobby character spawn point
                LobbyCharacterSpawnPoint.Spawn(actor.gameObject);
                selectedCharacter.actor = actor;
                CharacterActors.Add(actor);
            }
        }

        /// <summary>
        /// Rebuilds the entries from the player's characters, skipping null records, then restores
        /// the last selection by id if that id is still present, and otherwise selects nothing.
        /// Example: if selectedCharacterId names a character that was deleted since, no key matches
        /// and SelectCharacter(null) hides every preview.
        /// </summary>
        public virtual void LoadCharacters()
        {
            var characters = PlayerDatabase.me.Characters;
            var selectedCharacterId = PlayerDatabase.me.selectedCharacterId;
            // Destroy takes effect at the end of the frame, so the child indices stay valid during
            // this loop.
            for (int i = 0; i < characterListContainer.childCount; ++i)
            {
                Destroy(characterListContainer.GetChild(i).gameObject);
            }
            SelectableCharacters.Clear();
            foreach (var characterDatabase in characters.Values)
            {
                if (characterDatabase == null)
                    continue;
                var characterSelection = Instantiate(characterSelectionPrefab);
                characterSelection.transform.SetParent(characterListContainer);
                characterSelection.transform.position = Vector3.zero;
                characterSelection.transform.localEulerAngles = Vector3.zero;
                characterSelection.transform.localScale = Vector3.one;
                characterSelection.gameObject.SetActive(true);
                characterSelection.type = UICharacterSelection.Type.LIST_SCENE;
                characterSelection.characterDatabase = characterDatabase;
                // Dictionary Add throws if two records share a CharacterId, which would stop the
                // rebuild partway through.
                SelectableCharacters.Add(characterDatabase.CharacterId, characterSelection);
            }
            // Select character by last selection
            if (!string.IsNullOrEmpty(selectedCharacterId) && SelectableCharacters.ContainsKey(selectedCharacterId))
                SelectCharacter(SelectableCharacters[selectedCharacterId]);
            else
                SelectCharacter(null);
        }

        public virtual void CleanActors()
        {
            // Walks backwards so that RemoveAt does not skip items; actors already destroyed
            // compare as null and are only removed from the list.
            for (int i = CharacterActors.Count - 1; i >= 0; --i)
            {
                var obj = CharacterActors[i];
                if (obj != null)
                    Destroy(obj.gameObject);
                CharacterActors.RemoveAt(i);
            }
        }
    }
}
