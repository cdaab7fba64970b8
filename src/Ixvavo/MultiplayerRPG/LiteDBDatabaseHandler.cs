/*
 * Stores player and character records through LiteDB, with one collection per record type.
 * Inventory, equipment, skill levels, hotkeys and quests are linked to a character by CharacterId.
 * Each operation runs synchronously and calls its callback before returning. Saving a character
 * replaces all of its linked records inside one transaction, and GetOfflinePlayer loads them back
 * into the player's characters. Player, character and item records without an id get a GUID that
 * is not yet used in their collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Stores players and characters in a LiteDB file under Application.persistentDataPath. The
    /// file is opened shared, so two handlers of one process may use it.
    /// </summary>
    public class LiteDBDatabaseHandler : BaseDatabaseHandler
    {
        /// <summary>
        /// Fixed id of the local player record, so GetOfflinePlayer finds the same row every time.
        /// </summary>
        public const string OfflinePlayerId = "OfflinePlayer";
        public string databaseFile = "LocalDatabase.db";

        protected LiteDatabase database;
        public LiteDatabase Database
        {
            get
            {
                // Opened on first access. The directory is created first, and CreateDirectory does
                // nothing when it already exists.
                if (database == null)
                {
                    Directory.CreateDirectory(Application.persistentDataPath);
                    var connectionString = new ConnectionString();
                    connectionString.Filename = Path.Combine(Application.persistentDataPath, databaseFile);
                    connectionString.Connection = ConnectionType.Shared;
                    database = new LiteDatabase(connectionString);
                }
                return database;
            }
        }

        /// <summary>
        /// Each property asks the database for its collection on every access. These string names
        /// are the stored collection names, so renaming one leaves existing records unreachable.
        /// </summary>
        public ILiteCollection<PlayerDatabase> Players { get { return Database.GetCollection<PlayerDatabase>("players"); } }
        public ILiteCollection<CharacterDatabase> Characters { get { return Database.GetCollection<CharacterDatabase>("characters"); } }
        public ILiteCollection<CharacterItemDatabase> Inventory { get { return Database.GetCollection<CharacterItemDatabase>("inventory"); } }
        public ILiteCollection<CharacterItemDatabase> Equipments { get { return Database.GetCollection<CharacterItemDatabase>("equipments"); } }
        public ILiteCollection<CharacterSkillLevelDatabase> SkillLevels { get { return Database.GetCollection<CharacterSkillLevelDatabase>("skill_levels"); } }
        public ILiteCollection<CharacterHotKeyDatabase> HotKeys { get { return Database.GetCollection<CharacterHotKeyDatabase>("hotkeys"); } }
        public ILiteCollection<CharacterQuestDatabase> Quests { get { return Database.GetCollection<CharacterQuestDatabase>("quests"); } }

        protected virtual void OnDestroy()
        {
            // Disposing and clearing the field means a later Database access opens the file again.
            if (database != null)
                database.Dispose();
            database = null;
        }

        /// <summary>
        /// A null callback is allowed and skipped. Answer below does the same.
        /// </summary>
        protected static void Done(Action<DatabaseResult> result)
        {
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        protected static void Answer<T>(Action<T> result, T value)
        {
            if (result != null)
                result(value);
        }

        protected static Dictionary<string, T> ToDictionary<T>(IEnumerable<T> records) where T : DatabaseSchema
        {
            var dictionary = new Dictionary<string, T>();
            // Keyed by record Id. A repeated id keeps the last record.
            foreach (var record in records)
                dictionary[record.Id] = record;
            return dictionary;
        }

        protected static T FindById<T>(ILiteCollection<T> collection, string id)
        {
            // A null or empty id gives the default (null) without querying the collection.
            return string.IsNullOrEmpty(id) ? default(T) : collection.FindById(id);
        }

        #region Helper Functions
        protected string GenerateId<T>(params ILiteCollection<T>[] collections)
        {
            string id;
            do
            {
                id = Guid.NewGuid().ToString();
            } while (collections.Any(collection => collection.FindById(id) != null));
            return id;
        }

        public override string GeneratePlayerId()
        {
            return GenerateId(Players);
        }

        public override string GenerateCharacterId()
        {
            return GenerateId(Characters);
        }

        public override string GenerateItemId()
        {
            return GenerateId(Inventory, Equipments);
        }

        public override string GenerateLoginToken()
        {
            // Login tokens are not checked against anything.
            return Guid.NewGuid().ToString();
        }

        public override PlayerDatabase GetOfflinePlayer()
        {
            // The first call creates the offline player with an empty selected character and
            // stores it.
            var player = Players.FindById(OfflinePlayerId);
            if (player == null)
            {
                player = new PlayerDatabase();
                player.Id = OfflinePlayerId;
                player.selectedCharacterId = string.Empty;
                Players.Upsert(player);
            }
            // The query is materialized before the loop. Each stored offline character gets its
            // linked records loaded before SaveRecord puts it into the player.
            foreach (var character in Characters.Find(x => x.PlayerId == OfflinePlayerId).ToList())
            {
                LoadCharacterRelatedData(character);
                player.Characters.SaveRecord(character);
            }
            return player;
        }

        protected void LoadCharacterRelatedData(CharacterDatabase character)
        {
            var characterId = character.Id;
            character.Inventory.SaveList(Inventory.Find(x => x.CharacterId == characterId).ToList());
            character.Equipments.SaveList(Equipments.Find(x => x.CharacterId == characterId).ToList());
            character.SkillLevels.SaveList(SkillLevels.Find(x => x.CharacterId == characterId).ToList());
            character.HotKeys.SaveList(HotKeys.Find(x => x.CharacterId == characterId).ToList());
            character.Quests.SaveList(Quests.Find(x => x.CharacterId == characterId).ToList());
        }

        protected void DeleteCharacterRelatedData(CharacterDatabase character)
        {
            var characterId = character.Id;
            // Removes every linked record of the character, across the five collections, by
            // CharacterId.
            Inventory.DeleteMany(x => x.CharacterId == characterId);
            Equipments.DeleteMany(x => x.CharacterId == characterId);
            SkillLevels.DeleteMany(x => x.CharacterId == characterId);
            HotKeys.DeleteMany(x => x.CharacterId == characterId);
            Quests.DeleteMany(x => x.CharacterId == characterId);
        }

        public override void LoadLoginServerRequireDatabases(Action<DatabaseResult> result = null)
        {
            // LiteDB needs nothing preloaded, so both of these report success at once.
            Done(result);
        }

        public override void LoadGameServerRequireDatabases(Action<DatabaseResult> result = null)
        {
            Done(result);
        }
        #endregion

        #region Create / Save Datas
        public override void CreatePlayerCharacter(string playerId, CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            // Any PlayerId already on the character is overwritten. The character then goes
            // through the normal save, which also creates an id when it has none.
            character.PlayerId = playerId;
            SaveCharacterDatabase(character, result);
        }

        public override void SavePlayerSelectedCharacter(string playerId, string characterId, Action<DatabaseResult> result = null)
        {
            // Answers FAIL when the id is null, empty or unknown. Otherwise only the selected
            // character changes.
            var player = FindById(Players, playerId);
            if (player == null)
            {
                Answer(result, DatabaseResult.FAIL);
                return;
            }
            player.SelectedCharacterId = characterId;
            Players.Upsert(player);
            Done(result);
        }

        /// <summary>
        /// The offline player's characters live in the player: they are saved with it, and stored
        /// ones it no longer holds are deleted.
        /// </summary>
        public override void SavePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null)
        {
            if (string.IsNullOrEmpty(player.Id))
                player.Id = GeneratePlayerId();
            Players.Upsert(player);
            // Stored offline characters missing from player.Characters are deleted first, together
            // with their linked records, and then every held character is saved. Characters of
            // other players are not touched here.
            if (player.Id == OfflinePlayerId)
            {
                foreach (var character in Characters.Find(x => x.PlayerId == OfflinePlayerId).ToList())
                {
                    if (!player.Characters.ContainsKey(character.Id))
                        DeleteCharacterDatabase(character);
                }
                foreach (var character in player.Characters.Values)
                    SaveCharacterDatabase(character);
            }
            Done(result);
        }

        public override void SaveCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            if (string.IsNullOrEmpty(character.Id))
                character.Id = GenerateCharacterId();
            // The character row itself is written before the transaction starts.
            Characters.Upsert(character);
            // One transaction, so a failed save keeps the deleted records
            Database.BeginTrans();
            try
            {
                // Deleting and then re-inserting means a record removed from the character's lists
                // also disappears from storage. An item no longer in Inventory has no row after
                // the save.
                DeleteCharacterRelatedData(character);
                foreach (var skillLevel in character.SkillLevels.Values)
                    SaveSkillLevelDatabase(skillLevel);
                foreach (var item in character.Inventory.Values)
                    SaveInventoryDatabase(item);
                foreach (var item in character.Equipments.Values)
                    SaveEquipmentDatabase(item);
                foreach (var hotKey in character.HotKeys.Values)
                    SaveHotKeyDatabase(hotKey);
                foreach (var quest in character.Quests.Values)
                    SaveQuestDatabase(quest);
                Database.Commit();
            }
            catch
            {
                Database.Rollback();
                // The exception is rethrown, so the callback is not invoked when a save fails.
                throw;
            }
            Done(result);
        }

        public override void SaveSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null)
        {
            // No id is generated here. GetSkillLevel looks records up by
            // CharacterSkillLevelDatabase.CreateId(characterId, dataName), so a record is only
            // found when its Id matches that; hotkeys and quests are looked up the same way.
            SkillLevels.Upsert(skillLevel);
            Done(result);
        }

        public override void SaveEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            // Items without an id get one that is unused in both inventory and equipment.
            if (string.IsNullOrEmpty(item.Id))
                item.Id = GenerateItemId();
            Equipments.Upsert(item);
            Done(result);
        }

        public override void SaveInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            if (string.IsNullOrEmpty(item.Id))
                item.Id = GenerateItemId();
            Inventory.Upsert(item);
            Done(result);
        }

        public override void SaveHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null)
        {
            HotKeys.Upsert(hotkey);
            Done(result);
        }

        public override void SaveQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null)
        {
            Quests.Upsert(quest);
            Done(result);
        }
        #endregion

        #region Delete Datas
        public override void DeletePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null)
        {
            // Only characters held in player.Characters are deleted, each with its linked records.
            // Stored characters missing from that dictionary remain.
            Players.Delete(player.Id);
            foreach (var character in player.Characters.Values)
                DeleteCharacterDatabase(character);
            Done(result);
        }

        public override void DeleteCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            // Linked records go first, then the character row.
            DeleteCharacterRelatedData(character);
            Characters.Delete(character.Id);
            Done(result);
        }

        public override void DeleteSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null)
        {
            SkillLevels.Delete(skillLevel.Id);
            Done(result);
        }

        public override void DeleteEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            Equipments.Delete(item.Id);
            Done(result);
        }

        public override void DeleteInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            Inventory.Delete(item.Id);
            Done(result);
        }

        public override void DeleteHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null)
        {
            HotKeys.Delete(hotkey.Id);
            Done(result);
        }

        public override void DeleteQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null)
        {
            Quests.Delete(quest.Id);
            Done(result);
        }
        #endregion

        #region Get Datas
        public override void GetPlayer(string playerId, Action<PlayerDatabase> result = null)
        {
            // Answers null for a missing record and for a null or empty id.
            Answer(result, FindById(Players, playerId));
        }

        public override void GetCharacter(string characterId, Action<CharacterDatabase> result = null)
        {
            Answer(result, FindById(Characters, characterId));
        }

        public override void GetSkillLevel(string characterId, string dataName, Action<CharacterSkillLevelDatabase> result = null)
        {
            // The key combines the character id and the skill's data name, so one record exists
            // per skill per character.
            Answer(result, FindById(SkillLevels, CharacterSkillLevelDatabase.CreateId(characterId, dataName)));
        }

        public override void GetEquipment(string itemId, Action<CharacterItemDatabase> result = null)
        {
            Answer(result, FindById(Equipments, itemId));
        }

        public override void GetInventory(string itemId, Action<CharacterItemDatabase> result = null)
        {
            Answer(result, FindById(Inventory, itemId));
        }

        public override void GetHotKey(string characterId, string keyId, Action<CharacterHotKeyDatabase> result = null)
        {
            Answer(result, FindById(HotKeys, CharacterHotKeyDatabase.CreateId(characterId, keyId)));
        }

        public override void GetQuest(string characterId, string dataName, Action<CharacterQuestDatabase> result = null)
        {
            Answer(result, FindById(Quests, CharacterQuestDatabase.CreateId(characterId, dataName)));
        }

        public override void GetCharactersByPlayerId(string playerId, Action<Dictionary<string, CharacterDatabase>> result = null)
        {
            // Answers an empty dictionary, not null, when nothing matches.
            Answer(result, ToDictionary(Characters.Find(x => x.PlayerId == playerId)));
        }

        public override void GetSkillLevelsByCharacterId(string characterId, Action<Dictionary<string, CharacterSkillLevelDatabase>> result = null)
        {
            Answer(result, ToDictionary(SkillLevels.Find(x => x.CharacterId == characterId)));
        }

        public override void GetEquipmentsByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null)
        {
            Answer(result, ToDictionary(Equipments.Find(x => x.CharacterId == characterId)));
        }

        public override void GetInventoryByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null)
        {
            Answer(result, ToDictionary(Inventory.Find(x => x.CharacterId == characterId)));
        }

        public override void GetHotKeysByCharacterId(string characterId, Action<Dictionary<string, CharacterHotKeyDatabase>> result = null)
        {
            Answer(result, ToDictionary(HotKeys.Find(x => x.CharacterId == characterId)));
        }

        public override void GetQuestsByCharacterId(string characterId, Action<Dictionary<string, CharacterQuestDatabase>> result = null)
        {
            Answer(result, ToDictionary(Quests.Find(x => x.CharacterId == characterId)));
        }
        #endregion

        #region Check Existing/Valid Functions
        public override void IsValidUsernameAndPassword(string username, string password, Action<bool> result = null)
        {
            // Both fields must equal the stored values as given, so the password must be passed in
            // the same form it was saved in.
            Answer(result, Players.Exists(x => x.Username == username && x.Password == password));
        }

        public override void IsCharacterNameExists(string characterName, Action<bool> result = null)
        {
            // Checks the names of all stored characters, whichever player owns them.
            Answer(result, Characters.Exists(x => x.CharacterName == characterName));
        }

        public override void GetPlayerByUsername(string username, Action<PlayerDatabase> result = null)
        {
            // Answers the first match, or null when no player has that username.
            Answer(result, Players.FindOne(x => x.Username == username));
        }
        #endregion
    }
}
