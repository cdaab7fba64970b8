/*
 * Builds the character-creation screen from every creatable character template, shows a 3D preview
 * actor for the chosen template, and turns the confirmed name into a new character record.
 * LoadCharacters fills SelectableCharacters with one entry per template and selects the first.
 * SelectCharacter hides all previews, then reveals or spawns the one for that entry, caching it on
 * the entry and in CharacterActors. On confirm, the host type picks a path: an MMO host asks the
 * login network manager to create the character and waits for its event, while a Multiplayer host
 * clones the template locally and saves the offline player. Both paths end in AddCreatedCharacter,
 * which stores the record, marks it selected and switches the lobby to the character list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class UICharacterCreateScene : MonoBehaviour
    {
        public InputField inputCharacterName;
        public UICharacterSelection characterSelectionPrefab;
        public Transform characterListContainer;

        /// <summary>
        /// The backing lists are created lazily by the properties below, so other code should read
        /// through SelectableCharacters and CharacterActors rather than these fields.
        /// </summary>
        private List<UICharacterSelection> selectableCharacters;
        /// <summary>
        /// Holds every preview actor this screen has spawned; SelectCharacter hides them all before
        /// showing one, and CleanActors destroys them.
        /// </summary>
        private List<CharacterActor> characterActors;

        /// <summary>
        /// Set only through SelectCharacter; while it is null, both create paths do nothing.
        /// </summary>
        public UICharacterSelection selectedCharacter { get; private set; }

        public List<UICharacterSelection> SelectableCharacters
        {
            get
            {
                if (selectableCharacters == null)
                    selectableCharacters = new List<UICharacterSelection>();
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

        /// <summary>
        /// The input field is emptied at once, before any creation result arrives. Host types other
        /// than MMO and Multiplayer fall through the switch and create nothing.
        /// </summary>
        public virtual void OnConfirmCreateCharacterClick()
        {
            var characterName = inputCharacterName.text;
            inputCharacterName.text = string.Empty;
            switch (GlobalNetworkManager.Singleton.hostType)
            {
                case HostType.MMO:
                    CreateOnlineCharacter(characterName);
                    break;
                case HostType.Multiplayer:
                    CreateOfflineCharacter(characterName);
                    break;
            }
        }

        public virtual void CreateOnlineCharacter(string characterName)
        {
            if (selectedCharacter != null)
            {
                // Removing the handler before adding it leaves exactly one subscription even after
                // repeated presses, so one creation event adds the character once.
                LoginNetworkManager.Events.onClientCharacterCreated -= OnClientCharacterCreatedCallback;
                LoginNetworkManager.Events.onClientCharacterCreated += OnClientCharacterCreatedCallback;
                LoginNetworkManager.Singleton.CreateMMOCharacter(selectedCharacter.characterDatabase.DataName, characterName);
            }
        }

        /// <summary>
        /// Unsubscribes when it runs, so the handler fires once for each request made by
        /// CreateOnlineCharacter.
        /// </summary>
        protected virtual void OnClientCharacterCreatedCallback(CharacterDatabase character)
        {
            LoginNetworkManager.Events.onClientCharacterCreated -= OnClientCharacterCreatedCallback;
            AddCreatedCharacter(character);
        }

        /// <summary>
        /// Works on a clone, so the template stored on the selection entry stays unchanged for
        /// later creations. HP and mana start at the maxima that StatusCalculation gives for the
        /// clone. The character is added before SaveOfflinePlayer runs, so the save includes it.
        /// </summary>
        public virtual void CreateOfflineCharacter(string characterName)
        {
            if (selectedCharacter != null)
            {
                var characterDatabase = selectedCharacter.characterDatabase.Clone();
                characterDatabase.CharacterId = GlobalNetworkManager.DatabaseHandler.GenerateCharacterId();
                characterDatabase.PlayerId = PlayerDatabase.me.Id;
                characterDatabase.CharacterName = characterName;
                characterDatabase.CurrentHp = characterDatabase.StatusCalculation.MaxHp;
                characterDatabase.CurrentMana = characterDatabase.StatusCalculation.MaxMana;
                AddCreatedCharacter(characterDatabase);
                LoginNetworkManager.Singleton.SaveOfflinePlayer();
            }
        }

        public virtual void AddCreatedCharacter(CharacterDatabase character)
        {
            PlayerDatabase.me.Characters.Add(character.CharacterId, character);
            // Storing the new id as selectedCharacterId lets the character list open with this
            // character selected, because its LoadCharacters restores the selection by that id.
            PlayerDatabase.me.selectedCharacterId = character.CharacterId;
            UILobbyController.Singleton.sceneState = UILobbyController.SceneState.CharacterList;
        }

        /// <summary>
        /// Hides every spawned preview first, then shows only the entry passed in, and only if it
        /// belongs to the current list and has data. A cached actor is reactivated and reused.
        /// Otherwise the template's actor prefab is instantiated, given a lobby animator
        /// controller, placed at the lobby spawn point and cached on the entry, so an entry spawns
        /// its preview once while that actor exists. Passing null only hides everything.
        /// </summary>
        public virtual void SelectCharacter(UICharacterSelection characterSelection)
        {
            // Clean selecting characters
            for (int i = 0; i < CharacterActors.Count; ++i)
            {
                var obj = CharacterActors[i];
                if (obj != null)
                    obj.gameObject.SetActive(false);
            }
            // Show seleted character
            selectedCharacter = characterSelection;
            // IndexOf rejects entries that the most recent LoadCharacters did not build, such as
            // entries left over from an earlier load.
            if (selectedCharacter != null && selectedCharacter.characterDatabase != null && SelectableCharacters.IndexOf(selectedCharacter) >= 0)
            {
                var characterDatabase = selectedCharacter.characterDatabase;
                var dataName = characterDatabase.DataName;
                var characterData = GameNetworkManagerConfig.CharacterDataMap[dataName];
                if (selectedCharacter.actor != null)
                {
                    selectedCharacter.actor.gameObject.SetActive(true);
                    return;
                }
                var actor = Instantiate<CharacterActor>(characterData.actor);
                var animatorController = actor.gameObject.AddComponent<LobbyCharacterAnimatorController>();
                animatorController.Init(characterData.name, actor);
                // Setup lobby character spawn point
                LobbyCharacterSpawnPoint.Spawn(actor.gameObject);
                selectedCharacter.actor = actor;
                CharacterActors.Add(actor);
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch: it destroys the old UI entries, clears the list, then
        /// adds one entry for each non-null template with canPlayerCreate set. Each entry holds a
        /// fresh CharacterDatabase that carries only DataName and full HP and mana, and creation
        /// later clones it.
        /// </summary>
        public virtual void LoadCharacters()
        {
            var characterDataMap = GameNetworkManagerConfig.CharacterDataMap;
            var characterDatas = characterDataMap.ToValuesList();
            // Destroy is deferred until the end of the frame, so childCount and the child indices
            // stay stable while this loop runs.
            for (int i = 0; i < characterListContainer.childCount; ++i)
            {
                Destroy(characterListContainer.GetChild(i).gameObject);
            }
            // Preview actors of the old entries stay in CharacterActors until CleanActors runs;
            // SelectCharacter only hides them.
            SelectableCharacters.Clear();
            for (int i = 0; i < characterDatas.Count; ++i)
            {
                var characterData = characterDatas[i];
                if (characterData == null || !characterData.canPlayerCreate)
                    continue;
                var characterDatabase = new CharacterDatabase();
                characterDatabase.DataName = characterData.name;
                characterDatabase.CurrentHp = characterDatabase.StatusCalculation.MaxHp;
                characterDatabase.CurrentMana = characterDatabase.StatusCalculation.MaxMana;
                var characterSelection = Instantiate(characterSelectionPrefab);
                characterSelection.transform.SetParent(characterListContainer);
                // World position is zeroed after parenting, while rotation and scale are set in
                // local space, which resets whatever the prefab carried.
                characterSelection.transform.position = Vector3.zero;
                characterSelection.transform.localEulerAngles = Vector3.zero;
                characterSelection.transform.localScale = Vector3.one;
                characterSelection.gameObject.SetActive(true);
                characterSelection.type = UICharacterSelection.Type.CREATE_SCENE;
                characterSelection.characterDatabase = characterDatabase;
                SelectableCharacters.Add(characterSelection);
            }
            // Select first character by default
            if (SelectableCharacters.Count > 0)
                SelectCharacter(SelectableCharacters[0]);
            else
                SelectCharacter(null);
        }

        public virtual void CleanActors()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be visited; entries
            // whose objects are already destroyed compare as null and are only removed from the
            // list.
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
