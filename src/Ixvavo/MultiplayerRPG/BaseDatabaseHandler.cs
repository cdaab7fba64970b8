/*
 * Declares the storage contract for the game as an abstract Unity component. A subclass supplies
 * id generation, an offline player record, and create, save, delete, load and lookup operations
 * for players and characters and their skills, equipment, inventory, hotkeys and quests. Apart
 * from the offline player and the id generators, every operation reports back through a callback
 * rather than a return value. Each callback defaults to null, so callers may omit it, and an
 * implementation has to allow for a missing callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG {
    /// <summary>
    /// Being a MonoBehaviour, a concrete handler lives on a GameObject, and callers reach storage
    /// through this base type.
    /// </summary>
    public abstract class BaseDatabaseHandler : MonoBehaviour {
        /// <summary>
        /// FAIL is declared first, so it has the underlying value 0 and default(DatabaseResult) is
        /// FAIL.
        /// </summary>
        public enum DatabaseResult {
            FAIL,
            SUCCESS,
        }

        /// <summary>
        /// Being a public field, Unity serializes this level and shows it in the inspector; nothing
        /// in this class reads it.
        /// </summary>
        public LogFilter.FilterLevel logLevel;
        /// <summary>
        /// Generated ids become record keys: DatabaseCollection&lt;T&gt; keys by Id, so a repeated
        /// id makes SaveRecord overwrite the earlier record instead of adding one.
        /// </summary>
        public abstract string GeneratePlayerId();
        public abstract string GenerateCharacterId();
        public abstract string GenerateItemId();
        public abstract string GenerateLoginToken();

        #region Offline Database Implements
        /// <summary>
        /// This is the one data access here that returns its result directly instead of through a
        /// callback.
        /// </summary>
        public abstract PlayerDatabase GetOfflinePlayer();
        #endregion

        #region Assign / Create Database
        /// <summary>
        /// The owning player is passed as a separate id alongside the character record.
        /// </summary>
        public abstract void CreatePlayerCharacter(string playerId, CharacterDatabase character, Action<DatabaseResult> result = null);
        public abstract void SavePlayerSelectedCharacter(string playerId, string characterId, Action<DatabaseResult> result = null);
        /// <summary>
        /// Each save takes a whole record and reports only success or failure through
        /// DatabaseResult.
        /// </summary>
        public abstract void SavePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null);
        public abstract void SaveCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null);
        public abstract void SaveSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null);
        public abstract void SaveEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null);
        public abstract void SaveInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null);
        public abstract void SaveHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null);
        public abstract void SaveQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null);
        #endregion

        #region Remove / Delete Database
        /// <summary>
        /// Deletes receive the full record rather than just its id.
        /// </summary>
        public abstract void DeletePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null);
        public abstract void DeleteCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null);
        public abstract void DeleteSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null);
        public abstract void DeleteEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null);
        public abstract void DeleteInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null);
        public abstract void DeleteHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null);
        public abstract void DeleteQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null);
        #endregion

        #region Load Databases
        /// <summary>
        /// Load required databases for login server
        /// </summary>
        /// <param name="result"></param>
        public abstract void LoadLoginServerRequireDatabases(Action<DatabaseResult> result = null);
        /// <summary>
        /// Load required databases for game server
        /// </summary>
        /// <param name="result"></param>
        public abstract void LoadGameServerRequireDatabases(Action<DatabaseResult> result = null);
        #endregion

        #region Get Database(s)
        /// <summary>
        /// Lookups pass the record itself to the callback, with no DatabaseResult, so the value
        /// passed is the only way to signal a missing record.
        /// </summary>
        public abstract void GetPlayer(string playerId, Action<PlayerDatabase> result = null);
        public abstract void GetCharacter(string characterId, Action<CharacterDatabase> result = null);
        /// <summary>
        /// Skill levels, hotkeys and quests are found by character id plus a second key, while
        /// equipment and inventory are found by item id alone.
        /// </summary>
        public abstract void GetSkillLevel(string characterId, string dataName, Action<CharacterSkillLevelDatabase> result = null);
        public abstract void GetEquipment(string itemId, Action<CharacterItemDatabase> result = null);
        public abstract void GetInventory(string itemId, Action<CharacterItemDatabase> result = null);
        public abstract void GetHotKey(string characterId, string keyId, Action<CharacterHotKeyDatabase> result = null);
        public abstract void GetQuest(string characterId, string dataName, Action<CharacterQuestDatabase> result = null);
        /// <summary>
        /// A DatabaseCollection&lt;T&gt; derives from Dictionary&lt;string, T&gt;, so it can be
        /// handed to these callbacks directly.
        /// </summary>
        public abstract void GetCharactersByPlayerId(string playerId, Action<Dictionary<string, CharacterDatabase>> result = null);
        public abstract void GetSkillLevelsByCharacterId(string characterId, Action<Dictionary<string, CharacterSkillLevelDatabase>> result = null);
        public abstract void GetEquipmentsByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null);
        public abstract void GetInventoryByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null);
        public abstract void GetHotKeysByCharacterId(string characterId, Action<Dictionary<string, CharacterHotKeyDatabase>> result = null);
        public abstract void GetQuestsByCharacterId(string characterId, Action<Dictionary<string, CharacterQuestDatabase>> result = null);
        #endregion

        #region Read Data (Non task)
        /// <summary>
        /// These checks answer with a bool instead of a record or a DatabaseResult.
        /// </summary>
        public abstract void IsValidUsernameAndPassword(string username, string password, Action<bool> result = null);
        public abstract void IsCharacterNameExists(string characterName, Action<bool> result = null);
        public abstract void GetPlayerByUsername(string username, Action<PlayerDatabase> result = null);
        #endregion
    }
}
