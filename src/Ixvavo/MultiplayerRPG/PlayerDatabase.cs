/*
 * Stores one player's account record and that player's characters, for use with LiteDB and with
 * Unity's JsonUtility. Characters load asynchronously: UpdateRequireDatabases queries them by
 * player id, each character loads its own data, and one stored callback runs once the list and
 * every character report loaded. For JSON, the character collection passes through the public
 * characterList, which is filled before writing, read back after reading and cleared both times.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public class PlayerDatabase : DatabaseSchema
    {
        public static PlayerDatabase me;

        /// <summary>
        /// This field is protected with no SerializeField, so JsonUtility skips it; characterList
        /// carries its contents through JSON instead.
        /// </summary>
        protected DatabaseCollection<CharacterDatabase> characters;

        public string playerId;
        public string loginToken;
        public string username;
        public string password;
        public string selectedCharacterId;

        /// <summary>
        /// Filled by CreateTemporaryLists and emptied by ClearTemporaryLists; ToJson and FromJson
        /// wrap each conversion with both calls.
        /// </summary>
        public List<CharacterDatabase> characterList;

        /// <summary>
        /// Set by UpdateRequireDatabases and run at most once, then cleared by
        /// ValidateAllRequireDatabase.
        /// </summary>
        protected Action onUpdateRequireDatabasesDone;
        protected bool isCharactersLoaded = false;

        [BsonIgnore]
        public DatabaseCollection<CharacterDatabase> Characters
        {
            get
            {
                if (characters == null)
                    characters = new DatabaseCollection<CharacterDatabase>();
                return characters;
            }
        }

        [BsonIgnore]
        public CharacterDatabase SelectedCharacter
        {
            get
            {
                // Returns null when the selected id is not in the collection, for example before
                // the characters have loaded.
                return Characters.ContainsKey(selectedCharacterId) ? Characters[selectedCharacterId] : null;
            }
        }

        [BsonId]
        public override string Id
        {
            get { return PlayerId; }
            set { PlayerId = value; }
        }

        /// <summary>
        /// user id in database (primary key)
        /// </summary>
        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        /// <summary>
        /// user's login token in database table
        /// </summary>
        public string LoginToken
        {
            get { return loginToken; }
            set { loginToken = value; }
        }

        /// <summary>
        /// user name will want to display in game
        /// </summary>
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>
        /// password in database
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// character's id that is selected (for playing)
        /// </summary>
        public string SelectedCharacterId
        {
            get { return selectedCharacterId; }
            set { selectedCharacterId = value; }
        }

        /// <summary>
        /// True only after the player-level query has returned and every loaded character also
        /// reports its own data loaded. With zero characters, it is true as soon as the query
        /// returns.
        /// </summary>
        public bool IsAllRequireDatabaseLoaded()
        {
            if (!isCharactersLoaded)
                return false;
            foreach (CharacterDatabase character in Characters.Values)
            {
                if (!character.IsAllRequireDatabaseLoaded())
                    return false;
            }
            return true;
        }

        protected void ValidateAllRequireDatabase()
        {
            if (IsAllRequireDatabaseLoaded() && onUpdateRequireDatabasesDone != null)
            {
                onUpdateRequireDatabasesDone();
                // Cleared after running so that later character callbacks, which call this method
                // again, do not fire it a second time.
                onUpdateRequireDatabasesDone = null;
            }
        }

        /// <summary>
        /// A second call before the first finishes replaces the pending callback, so only the newer
        /// onDone runs. The loaded flag is reset, so a new load is done only once its own query has
        /// returned.
        /// </summary>
        public void UpdateRequireDatabases(Action onDone = null)
        {
            onUpdateRequireDatabasesDone = onDone;
            isCharactersLoaded = false;
            UpdateCharactersFromDatabase();
        }

        public void UpdateCharactersFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetCharactersByPlayerId(playerId, (result) =>
            {
                if (characters == null)
                    characters = new DatabaseCollection<CharacterDatabase>();
                // The collection is emptied and refilled from the query result, so characters no
                // longer returned are dropped.
                characters.Clear();
                foreach (CharacterDatabase resultItem in result.Values)
                {
                    // Each character reports back through ValidateAllRequireDatabase. Until
                    // isCharactersLoaded is set below, these checks fail; the call after the loop
                    // covers characters that finished first.
                    resultItem.UpdateRequireDatabases(() =>
                    {
                        ValidateAllRequireDatabase();
                    });
                    characters.SaveRecord(resultItem);
                }
                isCharactersLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        public void CreateTemporaryLists()
        {
            foreach (CharacterDatabase character in Characters.Values)
            {
                character.CreateTemporaryLists();
            }
            // Characters are prepared first so that their own lists are filled before the
            // collection is copied into characterList.
            characterList = Characters.ToValuesList();
        }

        public void LoadFromTemporaryLists()
        {
            // A null characterList leaves the current characters untouched.
            if (characterList != null)
            {
                Characters.Clear();
                Characters.SaveList(characterList);
                foreach (CharacterDatabase character in Characters.Values)
                {
                    character.LoadFromTemporaryLists();
                }
            }
        }

        public void ClearTemporaryLists()
        {
            if (characterList != null)
            {
                characterList.Clear();
                characterList = null;
            }
        }

        public static bool TryParseFromJson(string json, out PlayerDatabase data)
        {
            try
            {
                // Any exception from parsing or rebuilding is logged and turned into a false
                // result, with data set to null.
                data = FromJson(json);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                data = null;
                return false;
            }
        }

        public static PlayerDatabase FromJson(string json)
        {
            PlayerDatabase result = JsonUtility.FromJson<PlayerDatabase>(json);
            // JsonUtility only fills serialized fields, so the characters are rebuilt from
            // characterList and the list is then dropped.
            result.LoadFromTemporaryLists();
            result.ClearTemporaryLists();
            return result;
        }

        public static string ToJson(PlayerDatabase player)
        {
            if (player != null)
            {
                // The list is built just before writing so it appears in the JSON, and it is
                // cleared right after so it is not kept in memory.
                player.CreateTemporaryLists();
                string result = JsonUtility.ToJson(player);
                player.ClearTemporaryLists();
                return result;
            }
            return null;
        }
    }
}
