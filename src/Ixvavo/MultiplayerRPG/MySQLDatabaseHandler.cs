/*
 * Stores and loads players, characters and each character's skill levels, items, hotkeys and
 * quests in MySQL tables. Every public operation runs synchronously and passes its outcome to an
 * optional callback before it returns. Each operation gets a connection from CreateNewConnection
 * and hands it back to RemoveAndCloseConnection; while transactionConnection is set, both calls
 * reuse that one connection and leave it open. Saves follow one pattern: look the row up by its
 * key, insert a bare row holding only the key columns if none is found, then update the remaining
 * columns. SaveCharacterDatabase writes the character row, then deletes and re-saves all of the
 * character's child rows inside one transaction. Reads map rows to objects through the Read*Row
 * helpers; boolean flags are stored as 1/0 integers and quest progress as a comma-separated
 * string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using MySql.Data.MySqlClient;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Equipped and unequipped items share InventoryTable and differ only in equippedPosition. The
    /// int value of EquipablePosition.None marks an inventory item, and any other value marks
    /// equipment. The Save, Get and Delete methods for the two kinds branch on that column.
    /// </summary>
    public class MySQLDatabaseHandler : BaseDatabaseHandler
    {
        /// <summary>
        /// Table names are joined directly into every query string, so changing one of these values
        /// changes the table used by all reads, writes and deletes for that kind of data.
        /// </summary>
        public const string CharacterTable = "characters";
        public const string CharacterSkillTable = "character_skill_levels";
        public const string InventoryTable = "character_inventory";
        public const string QuestTable = "character_quests";
        public const string HotKeyTable = "character_hotkeys";
        public const string PlayerTable = "players";

        // Config
        public string host = "localhost";
        /// <summary>
        /// Typed uint because MySqlConnectionStringBuilder.Port is a uint; 3306 is MySQL's standard
        /// port.
        /// </summary>
        public uint port = 3306;
        /// <summary>
        /// These settings are read each time CreateNewConnection builds a connection string. A
        /// change therefore applies to the next connection opened and leaves connections that are
        /// already open untouched.
        /// </summary>
        public string databaseName = "unet_mmorpg";
        public string username = "root";
        public string password = string.Empty;

        /// <summary>
        /// Holds every connection opened outside a transaction. RemoveAndCloseConnection takes
        /// entries out, and OnDestroy closes whatever is left. The Developer-level log lines report
        /// its count after each add or remove.
        /// </summary>
        protected List<MySqlConnection> allConnections = new List<MySqlConnection>();
        // While set, every query runs on it, inside its transaction
        protected MySqlConnection transactionConnection;

        /// <summary>
        /// Returns the shared transaction connection if one is set. Otherwise it opens a new
        /// connection from the config fields, tracks it in allConnections and returns it. Each
        /// caller is expected to pass the result to RemoveAndCloseConnection when it is finished.
        /// </summary>
        public MySqlConnection CreateNewConnection()
        {
            // Returning the shared connection here is what pulls the nested Save and Delete calls
            // into SaveCharacterDatabase's transaction. The shared connection is not added to
            // allConnections a second time.
            if (transactionConnection != null)
                return transactionConnection;
            var newConnection = new MySqlConnection(new MySqlConnectionStringBuilder()
            {
                Server = host,
                Port = port,
                Database = databaseName,
                UserID = username,
                Password = password
            }.ToString());
            // Open throws if the server can't be reached. Because that happens before the Add
            // below, a connection that failed to open is never tracked.
            newConnection.Open();
            allConnections.Add(newConnection);
            // Logging happens only when the inherited logLevel is at or below Developer.
            if (logLevel <= LogFilter.FilterLevel.Developer)
                Debug.Log("Added MySQL Connection amount: " + allConnections.Count);
            return newConnection;
        }

        /// <summary>
        /// Ignores null. It also ignores the current transaction connection, so a nested call
        /// inside a transaction cannot close the connection while the transaction is still running.
        /// </summary>
        protected void RemoveAndCloseConnection(MySqlConnection connection)
        {
            // Only the finally block in SaveCharacterDatabase closes the transaction connection,
            // and it clears the field first so that this check no longer matches.
            if (connection == null || connection == transactionConnection)
                return;
            // The connection is closed even if it is not in the list. Removal and logging happen
            // only when it is tracked.
            connection.Close();
            if (allConnections.Contains(connection))
            {
                allConnections.Remove(connection);
                if (logLevel <= LogFilter.FilterLevel.Developer)
                    Debug.Log("Removed MySQL Connection amount: " + allConnections.Count);
            }
        }

        /// <summary>
        /// Closes every connection still in allConnections, then empties the list. This includes
        /// connections left open when a method threw between CreateNewConnection and
        /// RemoveAndCloseConnection.
        /// </summary>
        protected virtual void OnDestroy()
        {
            foreach (var connection in allConnections)
            {
                connection.Close();
            }
            allConnections.Clear();
        }
        #region Create New Datas
        /// <summary>
        /// Stamps the owner's id onto the character and then runs the full SaveCharacterDatabase
        /// path, so a new character gets its Id, its row and its child rows the same way an
        /// existing one is re-saved.
        /// </summary>
        public override void CreatePlayerCharacter(string playerId, CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            character.PlayerId = playerId;
            SaveCharacterDatabase(character, result);
        }
        #endregion

        #region Save/Update Datas
        /// <summary>
        /// Runs only an UPDATE, with no insert step. If no player row matches, nothing is written
        /// and SUCCESS is still reported.
        /// </summary>
        public override void SavePlayerSelectedCharacter(string playerId, string characterId, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand updateCmd = connection.CreateCommand();
            updateCmd.CommandText = "UPDATE " + PlayerTable + " SET selectedCharacterId=@characterId" +
                " WHERE playerId LIKE @playerId LIMIT 1;\n";
            AddParameter(updateCmd, "@characterId", characterId);
            AddParameter(updateCmd, "@playerId", playerId);
            updateCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);

            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Writes the character row in three steps: assign an Id if needed, insert a bare row if
        /// none exists, then update every column. Next it opens a transaction and replaces all of
        /// the character's child rows. The row insert and update run before transactionConnection
        /// is set, so they use their own connections outside the transaction.
        /// </summary>
        public override void SaveCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            string queryString = string.Empty;
            // The Id is assigned before the lookup so that the insert, the update and every child
            // row share it. The caller's object keeps the new Id after the call.
            if (string.IsNullOrEmpty(character.Id))
                character.Id = GenerateCharacterId();
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                queryString = "SELECT characterId FROM " + CharacterTable + " WHERE characterId LIKE @characterId LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@characterId", character.Id);
                // ExecuteScalar returns null when the SELECT finds no row, and that null is the
                // only signal used to decide whether to insert.
                object characterId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (characterId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    // Only the key columns are filled here. Every other column keeps its table
                    // default until the UPDATE below overwrites it.
                    queryString = "INSERT INTO " + CharacterTable + " (characterId, playerId)" +
                        "  VALUES (@characterId, @playerId);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@characterId", character.Id);
                    AddParameter(cmd, "@playerId", character.PlayerId);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Flags are stored as 1 or 0. ReadCharacterRow turns them back into booleans by
            // testing for exactly 1.
            var sqlIsSetRespawnPosition = character.isSetRespawnPosition ? 1 : 0;
            var sqlIsCharacterSpawnedOnce = character.isCharacterSpawnedOnce ? 1 : 0;
            // Update character data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                // Overwrites every stored column and sets updatedAt from the server clock via
                // NOW(). LIMIT 1 caps the change at one row.
                queryString = "UPDATE " + CharacterTable +
                    " SET playerId=@playerId, dataName=@dataName, characterName=@characterName" +
                    ", level=@level, exp=@exp" +
                    ", addStr=@addStr, addAgi=@addAgi, addInt=@addInt" +
                    ", statusPoint=@statusPoint, skillPoint=@skillPoint" +
                    ", currentHp=@currentHp, currentMana=@currentMana" +
                    ", currentFood=@currentFood, currentWater=@currentWater" +
                    ", money=@money, currentMap=@currentMap" +
                    ", currentPositionX=@currentPositionX, currentPositionY=@currentPositionY, currentPositionZ=@currentPositionZ" +
                    ", respawnMap=@respawnMap" +
                    ", respawnPositionX=@respawnPositionX, respawnPositionY=@respawnPositionY, respawnPositionZ=@respawnPositionZ" +
                    ", isSetRespawnPosition=@isSetRespawnPosition, isCharacterSpawnedOnce=@isCharacterSpawnedOnce, updatedAt=NOW()" +
                    " WHERE characterId LIKE @characterId LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@playerId", character.playerId);
                AddParameter(updateCmd, "@dataName", character.dataName);
                AddParameter(updateCmd, "@characterName", character.characterName);
                AddParameter(updateCmd, "@level", character.level);
                AddParameter(updateCmd, "@exp", character.exp);
                AddParameter(updateCmd, "@addStr", character.addStr);
                AddParameter(updateCmd, "@addAgi", character.addAgi);
                AddParameter(updateCmd, "@addInt", character.addInt);
                AddParameter(updateCmd, "@statusPoint", character.statusPoint);
                AddParameter(updateCmd, "@skillPoint", character.skillPoint);
                AddParameter(updateCmd, "@currentHp", character.currentHp);
                AddParameter(updateCmd, "@currentMana", character.currentMana);
                AddParameter(updateCmd, "@currentFood", character.currentFood);
                AddParameter(updateCmd, "@currentWater", character.currentWater);
                AddParameter(updateCmd, "@money", character.money);
                AddParameter(updateCmd, "@currentMap", character.currentMap);
                // The Vector3 position is split into three float columns. ReadCharacterRow writes
                // them back into x, y and z in the same order.
                AddParameter(updateCmd, "@currentPositionX", character.currentPosition.x);
                AddParameter(updateCmd, "@currentPositionY", character.currentPosition.y);
                AddParameter(updateCmd, "@currentPositionZ", character.currentPosition.z);
                AddParameter(updateCmd, "@respawnMap", character.respawnMap);
                AddParameter(updateCmd, "@respawnPositionX", character.respawnPosition.x);
                AddParameter(updateCmd, "@respawnPositionY", character.respawnPosition.y);
                AddParameter(updateCmd, "@respawnPositionZ", character.respawnPosition.z);
                AddParameter(updateCmd, "@isSetRespawnPosition", sqlIsSetRespawnPosition);
                AddParameter(updateCmd, "@isCharacterSpawnedOnce", sqlIsCharacterSpawnedOnce);
                AddParameter(updateCmd, "@characterId", character.Id);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Save nessary data, in one transaction, so a failed save keeps the deleted rows
            transactionConnection = CreateNewConnection();
            // transactionConnection was set just above while the field was still null, so
            // CreateNewConnection opened a fresh tracked connection. Until the finally block runs,
            // every nested Save, Delete and Generate call gets this same connection back and
            // leaves it open.
            try
            {
                // If an exception escapes before Commit, the using block disposes the transaction
                // without committing it. Disposing an uncommitted transaction rolls it back.
                using (MySqlTransaction transaction = transactionConnection.BeginTransaction())
                {
                    // Deleting before re-saving makes the stored child rows match the in-memory
                    // collections exactly. For example, if the table holds skills A, B and C but
                    // SkillLevels holds only A and C, the result is rows for A and C only.
                    DeleteCharacterRelatedData(character);
                    foreach (var skillLevel in character.SkillLevels.Values)
                    {
                        SaveSkillLevelDatabase(skillLevel);
                    }

                    // SaveInventoryDatabase returns at once for equipped items, so only entries
                    // whose position is None are written from Inventory.
                    foreach (var item in character.Inventory.Values)
                    {
                        SaveInventoryDatabase(item);
                    }

                    // SaveEquipmentDatabase returns at once for position None, so an unequipped
                    // item placed in Equipments is not written. The delete above has already
                    // removed its old row.
                    foreach (var item in character.Equipments.Values)
                    {
                        SaveEquipmentDatabase(item);
                    }

                    foreach (var hotKey in character.HotKeys.Values)
                    {
                        SaveHotKeyDatabase(hotKey);
                    }

                    foreach (var quest in character.Quests.Values)
                    {
                        SaveQuestDatabase(quest);
                    }
                    // Commits the delete and all re-inserted child rows together. Nothing from
                    // this block is visible as committed before this call.
                    transaction.Commit();
                }
            }
            finally
            {
                // The field is copied and cleared before closing. RemoveAndCloseConnection refuses
                // to close the connection while it is still transactionConnection, and clearing
                // the field also stops later calls from reusing a closed connection.
                var connection = transactionConnection;
                transactionConnection = null;
                RemoveAndCloseConnection(connection);
            }

            // Reached only when every step succeeded. An exception from any query skips the
            // callback and propagates to the caller after the finally block.
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Writes only equipped items into InventoryTable, using the same lookup, insert and update
        /// steps as SaveInventoryDatabase.
        /// </summary>
        public override void SaveEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            // Returns for an unequipped item without writing and without invoking the callback.
            if (item.EquippedPosition == ItemData.EquipablePosition.None)
                return;
            string queryString = string.Empty;
            // GenerateItemId checks InventoryTable for a collision, which is the table this item
            // is written to.
            if (string.IsNullOrEmpty(item.Id))
                item.Id = GenerateItemId();
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                // Looks up the same table and key as SaveInventoryDatabase. That is how an item
                // moving between equipped and unequipped keeps its single row.
                queryString = "SELECT itemId FROM " + InventoryTable + " WHERE itemId LIKE @itemId LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@itemId", item.Id);
                object itemId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (itemId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    queryString = "INSERT INTO " + InventoryTable + " (itemId, playerId, characterId)" +
                        "  VALUES (@itemId, @playerId, @characterId);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@itemId", item.Id);
                    AddParameter(cmd, "@playerId", item.PlayerId);
                    AddParameter(cmd, "@characterId", item.CharacterId);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Update item data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                // equippedPosition is written as the enum's int value. ReadCharacterItemRow casts
                // it back, and the Get queries filter on it.
                queryString = "UPDATE " + InventoryTable +
                    " SET playerId=@playerId, characterId=@characterId, dataName=@dataName" +
                    ", level=@level, amount=@amount, equippedPosition=@equippedPosition" +
                    ", updatedAt=NOW()" +
                    " WHERE itemId LIKE @itemId LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@playerId", item.playerId);
                AddParameter(updateCmd, "@characterId", item.characterId);
                AddParameter(updateCmd, "@dataName", item.dataName);
                AddParameter(updateCmd, "@level", item.level);
                AddParameter(updateCmd, "@amount", item.amount);
                AddParameter(updateCmd, "@equippedPosition", (int)item.equippedPosition);
                AddParameter(updateCmd, "@itemId", item.Id);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// A hotkey row is identified by keyId and characterId together. No id is generated, so
        /// both values must already be set on the object.
        /// </summary>
        public override void SaveHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null)
        {
            string queryString = string.Empty;
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                // listId is used only to test whether a row exists; its value is never read.
                queryString = "SELECT listId FROM " + HotKeyTable + " WHERE keyId LIKE @keyId AND characterId LIKE @characterId LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@keyId", hotkey.keyId);
                AddParameter(cmd, "@characterId", hotkey.characterId);
                object listId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (listId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    queryString = "INSERT INTO " + HotKeyTable + " (keyId, characterId)" +
                        "  VALUES (@keyId, @characterId);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@keyId", hotkey.keyId);
                    AddParameter(cmd, "@characterId", hotkey.characterId);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Update hotkey data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                // The three activate columns are overwritten together. Any of them left null on
                // the object is stored as an empty string by CreateParameter.
                queryString = "UPDATE " + HotKeyTable +
                    " SET activatePotionItemDataName=@activatePotionItemDataName, activateEquipmentItemId=@activateEquipmentItemId, activateSkillDataName=@activateSkillDataName" +
                    " WHERE keyId LIKE @keyId AND characterId LIKE @characterId LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@activatePotionItemDataName", hotkey.activatePotionItemDataName);
                AddParameter(updateCmd, "@activateEquipmentItemId", hotkey.activateEquipmentItemId);
                AddParameter(updateCmd, "@activateSkillDataName", hotkey.activateSkillDataName);
                AddParameter(updateCmd, "@keyId", hotkey.keyId);
                AddParameter(updateCmd, "@characterId", hotkey.characterId);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Writes only unequipped items, the counterpart of SaveEquipmentDatabase on the same
        /// table.
        /// </summary>
        public override void SaveInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            // Returns for an equipped item without writing and without invoking the callback.
            if (item.EquippedPosition != ItemData.EquipablePosition.None)
                return;
            string queryString = string.Empty;
            if (string.IsNullOrEmpty(item.Id))
                item.Id = GenerateItemId();
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                queryString = "SELECT itemId FROM " + InventoryTable + " WHERE itemId LIKE @itemId LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@itemId", item.Id);
                object itemId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (itemId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    queryString = "INSERT INTO " + InventoryTable + " (itemId, playerId, characterId)" +
                        "  VALUES (@itemId, @playerId, @characterId);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@itemId", item.Id);
                    AddParameter(cmd, "@playerId", item.PlayerId);
                    AddParameter(cmd, "@characterId", item.CharacterId);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Update item data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                queryString = "UPDATE " + InventoryTable +
                    " SET playerId=@playerId, characterId=@characterId, dataName=@dataName" +
                    ", level=@level, amount=@amount, equippedPosition=@equippedPosition" +
                    ", updatedAt=NOW()" +
                    " WHERE itemId LIKE @itemId LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@playerId", item.playerId);
                AddParameter(updateCmd, "@characterId", item.characterId);
                AddParameter(updateCmd, "@dataName", item.dataName);
                AddParameter(updateCmd, "@level", item.level);
                AddParameter(updateCmd, "@amount", item.amount);
                AddParameter(updateCmd, "@equippedPosition", (int)item.equippedPosition);
                AddParameter(updateCmd, "@itemId", item.Id);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Upserts the player row keyed by Id, generating an Id first when it is empty. Child
        /// character rows are not touched here.
        /// </summary>
        public override void SavePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null)
        {
            string queryString = string.Empty;
            if (string.IsNullOrEmpty(player.Id))
                player.Id = GenerateItemId();
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                queryString = "SELECT playerId FROM " + PlayerTable + " WHERE playerId LIKE @playerId LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@playerId", player.Id);
                object playerId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (playerId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    // The insert already writes username and password. The update below writes
                    // them again together with the token and selected character.
                    queryString = "INSERT INTO " + PlayerTable + " (playerId, username, password)" +
                        "  VALUES (@playerId, @username, @password);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@playerId", player.Id);
                    AddParameter(cmd, "@username", player.username);
                    AddParameter(cmd, "@password", player.password);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Update player data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                // A null loginToken or selectedCharacterId is stored as an empty string, because
                // CreateParameter swaps null for string.Empty.
                queryString = "UPDATE " + PlayerTable +
                    " SET username=@username, password=@password, loginToken=@loginToken, selectedCharacterId=@selectedCharacterId" +
                    ", updatedAt=NOW()" +
                    " WHERE playerId LIKE @playerId LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@username", player.username);
                AddParameter(updateCmd, "@password", player.password);
                AddParameter(updateCmd, "@loginToken", player.loginToken);
                AddParameter(updateCmd, "@selectedCharacterId", player.selectedCharacterId);
                AddParameter(updateCmd, "@playerId", player.Id);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// A quest row is identified by characterId and dataName together. No id is generated for
        /// it.
        /// </summary>
        public override void SaveQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null)
        {
            string queryString = string.Empty;
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                queryString = "SELECT listId FROM " + QuestTable + " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@characterId", quest.CharacterId);
                AddParameter(cmd, "@dataName", quest.DataName);
                object listId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (listId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    queryString = "INSERT INTO " + QuestTable + " (characterId, dataName)" +
                        "  VALUES (@characterId, @dataName);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@characterId", quest.CharacterId);
                    AddParameter(cmd, "@dataName", quest.DataName);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Stored as 1/0; ReadCharacterQuestRow treats only 1 as cleared.
            var sqlIsClear = quest.IsClear ? 1 : 0;
            // Update quest data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                queryString = "UPDATE " + QuestTable +
                    " SET clearCount=@clearCount, currentProgresses=@currentProgresses, isClear=@isClear" +
                    " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@clearCount", quest.clearCount);
                // Progress values are flattened to text. For example, [3, 0, 5] is stored as
                // "3,0,5", and ReadQuestProgresses parses it back into [3, 0, 5].
                AddParameter(updateCmd, "@currentProgresses", WriteQuestProgresses(quest.currentProgresses));
                AddParameter(updateCmd, "@isClear", sqlIsClear);
                AddParameter(updateCmd, "@characterId", quest.CharacterId);
                AddParameter(updateCmd, "@dataName", quest.DataName);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// A skill row is identified by characterId and dataName together, and level is the only
        /// column the update changes.
        /// </summary>
        public override void SaveSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null)
        {
            string queryString = string.Empty;
            // Add empty row if not exists
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand cmd = connection.CreateCommand();
                queryString = "SELECT listId FROM " + CharacterSkillTable + " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n";
                cmd.CommandText = queryString;
                AddParameter(cmd, "@characterId", skillLevel.characterId);
                AddParameter(cmd, "@dataName", skillLevel.dataName);
                object listId = cmd.ExecuteScalar();
                RemoveAndCloseConnection(connection);
                if (listId == null)
                {
                    // No found, create new empty row
                    connection = CreateNewConnection();
                    cmd = connection.CreateCommand();
                    queryString = "INSERT INTO " + CharacterSkillTable + " (characterId, dataName)" +
                        "  VALUES (@characterId, @dataName);\n";
                    cmd.CommandText = queryString;
                    AddParameter(cmd, "@characterId", skillLevel.characterId);
                    AddParameter(cmd, "@dataName", skillLevel.dataName);
                    cmd.ExecuteNonQuery();
                    RemoveAndCloseConnection(connection);
                }
            }

            // Update skill level data
            {
                MySqlConnection connection = CreateNewConnection();
                MySqlCommand updateCmd = connection.CreateCommand();
                queryString = "UPDATE " + CharacterSkillTable +
                    " SET level=@level" +
                    " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n";
                updateCmd.CommandText = queryString;
                AddParameter(updateCmd, "@level", skillLevel.level);
                AddParameter(updateCmd, "@characterId", skillLevel.characterId);
                AddParameter(updateCmd, "@dataName", skillLevel.dataName);
                updateCmd.ExecuteNonQuery();
                RemoveAndCloseConnection(connection);
            }

            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }
        #endregion

        #region Delete Datas
        /// <summary>
        /// Removes the child rows first, then the character row. The character row is matched on
        /// both characterId and playerId with exact equality.
        /// </summary>
        public override void DeleteCharacterDatabase(CharacterDatabase character, Action<DatabaseResult> result = null)
        {
            DeleteCharacterRelatedData(character);
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + CharacterTable + " WHERE characterId=@characterId AND playerId=@playerId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@characterId", character.Id);
            AddParameter(deleteCmd, "@playerId", character.playerId);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        protected void DeleteCharacterRelatedData(CharacterDatabase character)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + CharacterSkillTable + " WHERE characterId LIKE @characterId;\n";
            queryString += "DELETE FROM " + InventoryTable + " WHERE characterId LIKE @characterId;\n";
            queryString += "DELETE FROM " + HotKeyTable + " WHERE characterId LIKE @characterId;\n";
            queryString += "DELETE FROM " + QuestTable + " WHERE characterId LIKE @characterId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@characterId", character.Id);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
        }

        /// <summary>
        /// Uses the same statement as DeleteInventoryDatabase. The row must match itemId, playerId
        /// and characterId exactly, so a mismatch in any one of them deletes nothing.
        /// </summary>
        public override void DeleteEquipmentDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + InventoryTable + " WHERE itemId=@itemId AND playerId=@playerId AND characterId=@characterId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@itemId", item.Id);
            AddParameter(deleteCmd, "@playerId", item.PlayerId);
            AddParameter(deleteCmd, "@characterId", item.CharacterId);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Matches the hotkey's composite key with exact equality; the key is taken from the KeyId
        /// property.
        /// </summary>
        public override void DeleteHotKeyDatabase(CharacterHotKeyDatabase hotkey, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + HotKeyTable + " WHERE keyId=@keyId AND characterId=@characterId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@keyId", hotkey.KeyId);
            AddParameter(deleteCmd, "@characterId", hotkey.characterId);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// The row must match all three ids; equippedPosition is not checked, so this also removes
        /// an equipped item with the same ids.
        /// </summary>
        public override void DeleteInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + InventoryTable + " WHERE itemId=@itemId AND playerId=@playerId AND characterId=@characterId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@itemId", item.Id);
            AddParameter(deleteCmd, "@playerId", item.PlayerId);
            AddParameter(deleteCmd, "@characterId", item.CharacterId);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Deletes the player row first, then each character in player.Characters through
        /// DeleteCharacterDatabase. Only characters loaded into that dictionary are removed with
        /// it.
        /// </summary>
        public override void DeletePlayerDatabase(PlayerDatabase player, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + PlayerTable + " WHERE playerId=@playerId;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@playerId", player.Id);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Each DeleteCharacterDatabase call opens its own connections and invokes no callback,
            // because result is left at its default of null.
            foreach (var character in player.Characters.Values)
            {
                DeleteCharacterDatabase(character);
            }
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Deletes by exact characterId and dataName, the same composite key that SaveQuestDatabase
        /// uses.
        /// </summary>
        public override void DeleteQuestDatabase(CharacterQuestDatabase quest, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + QuestTable + " WHERE characterId=@characterId AND dataName=@dataName;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@characterId", quest.CharacterId);
            AddParameter(deleteCmd, "@dataName", quest.DataName);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Deletes by exact characterId and dataName, the same composite key that
        /// SaveSkillLevelDatabase uses.
        /// </summary>
        public override void DeleteSkillLevelDatabase(CharacterSkillLevelDatabase skillLevel, Action<DatabaseResult> result = null)
        {
            MySqlConnection connection = CreateNewConnection();
            MySqlCommand deleteCmd = connection.CreateCommand();
            string queryString = "DELETE FROM " + CharacterSkillTable + " WHERE characterId=@characterId AND dataName=@dataName;\n";
            deleteCmd.CommandText = queryString;
            AddParameter(deleteCmd, "@characterId", skillLevel.characterId);
            AddParameter(deleteCmd, "@dataName", skillLevel.dataName);
            deleteCmd.ExecuteNonQuery();
            RemoveAndCloseConnection(connection);
            // Notify success
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }
        #endregion

        #region Read Datas From DataReader
        /// <summary>
        /// Reads columns by name, so the column order returned by SELECT * does not matter. The
        /// reader must already be positioned on a row by a successful Read call.
        /// </summary>
        public CharacterDatabase ReadCharacterRow(MySqlDataReader reader)
        {
            var character = new CharacterDatabase();
            character.characterId = reader.GetString("characterId");
            character.playerId = reader.GetString("playerId");
            character.dataName = reader.GetString("dataName");
            character.characterName = reader.GetString("characterName");
            character.level = reader.GetInt32("level");
            character.exp = reader.GetInt32("exp");
            character.addStr = reader.GetInt32("addStr");
            character.addAgi = reader.GetInt32("addAgi");
            character.addInt = reader.GetInt32("addInt");
            character.statusPoint = reader.GetInt32("statusPoint");
            character.skillPoint = reader.GetInt32("skillPoint");
            character.currentHp = reader.GetInt32("currentHp");
            character.currentMana = reader.GetInt32("currentMana");
            character.currentFood = reader.GetInt32("currentFood");
            character.currentWater = reader.GetInt32("currentWater");
            character.money = reader.GetInt32("money");
            character.currentMap = reader.GetString("currentMap");
            character.currentPosition.x = reader.GetFloat("currentPositionX");
            character.currentPosition.y = reader.GetFloat("currentPositionY");
            character.currentPosition.z = reader.GetFloat("currentPositionZ");
            character.respawnMap = reader.GetString("respawnMap");
            character.respawnPosition.x = reader.GetFloat("respawnPositionX");
            character.respawnPosition.y = reader.GetFloat("respawnPositionY");
            character.respawnPosition.z = reader.GetFloat("respawnPositionZ");
            // Any stored value other than 1, including 0 or 2, reads back as false.
            character.isSetRespawnPosition = reader.GetInt16("isSetRespawnPosition") == 1;
            character.isCharacterSpawnedOnce = reader.GetInt16("isCharacterSpawnedOnce") == 1;
            return character;
        }

        public CharacterHotKeyDatabase ReadCharacterHotKeyRow(MySqlDataReader reader)
        {
            var hotkey = new CharacterHotKeyDatabase();
            hotkey.keyId = reader.GetString("keyId");
            hotkey.characterId = reader.GetString("characterId");
            hotkey.activatePotionItemDataName = reader.GetString("activatePotionItemDataName");
            hotkey.activateEquipmentItemId = reader.GetString("activateEquipmentItemId");
            hotkey.activateSkillDataName = reader.GetString("activateSkillDataName");
            return hotkey;
        }

        public CharacterItemDatabase ReadCharacterItemRow(MySqlDataReader reader)
        {
            var item = new CharacterItemDatabase();
            item.itemId = reader.GetString("itemId");
            item.playerId = reader.GetString("playerId");
            item.characterId = reader.GetString("characterId");
            item.dataName = reader.GetString("dataName");
            item.level = reader.GetInt32("level");
            item.amount = reader.GetInt32("amount");
            // The int is cast straight to the enum with no range check, so an unknown number
            // becomes an unnamed enum value.
            item.equippedPosition = (ItemData.EquipablePosition)reader.GetInt32("equippedPosition");
            return item;
        }

        public CharacterQuestDatabase ReadCharacterQuestRow(MySqlDataReader reader)
        {
            var quest = new CharacterQuestDatabase();
            quest.characterId = reader.GetString("characterId");
            quest.dataName = reader.GetString("dataName");
            quest.clearCount = reader.GetInt32("clearCount");
            // Text is split on commas and parsed; an empty column gives an empty array.
            quest.currentProgresses = ReadQuestProgresses(reader.GetString("currentProgresses"));
            quest.isClear = reader.GetInt16("isClear") == 1;
            return quest;
        }

        public CharacterSkillLevelDatabase ReadCharacterSkillLevelRow(MySqlDataReader reader)
        {
            var skillLevel = new CharacterSkillLevelDatabase();
            skillLevel.characterId = reader.GetString("characterId");
            skillLevel.dataName = reader.GetString("dataName");
            skillLevel.level = reader.GetInt32("level");
            return skillLevel;
        }

        /// <summary>
        /// Maps a player row, including password and loginToken as stored strings.
        /// </summary>
        public PlayerDatabase ReadPlayerRow(MySqlDataReader reader)
        {
            var player = new PlayerDatabase();
            player.playerId = reader.GetString("playerId");
            player.username = reader.GetString("username");
            player.password = reader.GetString("password");
            player.loginToken = reader.GetString("loginToken");
            player.selectedCharacterId = reader.GetString("selectedCharacterId");
            return player;
        }

        /// <summary>
        /// Parses comma-separated integers. For example, "3,0,5" becomes [3, 0, 5], and null or ""
        /// gives an empty array. int.Parse throws FormatException on any piece that is not an
        /// integer, so "3,,5" fails at the empty middle piece.
        /// </summary>
        private int[] ReadQuestProgresses(string str)
        {
            if (string.IsNullOrEmpty(str))
                return new int[0];
            var strArray = str.Split(',');
            var progresses = new int[strArray.Length];
            for (int i = 0; i < strArray.Length; ++i)
            {
                progresses[i] = int.Parse(strArray[i]);
            }
            return progresses;
        }

        /// <summary>
        /// Joins the values with commas and no spaces. For example, [3, 0, 5] becomes "3,0,5" and
        /// an empty array becomes "". A null array throws when Length is read.
        /// </summary>
        private string WriteQuestProgresses(int[] progresses)
        {
            var str = string.Empty;
            for (int i = 0; i < progresses.Length; ++i)
            {
                if (i > 0)
                    str += ',';
                str += progresses[i];
            }
            return str;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Keeps drawing new GUIDs until one is not found in CharacterTable, opening and closing a
        /// connection for each attempt. Inside a transaction, every attempt runs on the transaction
        /// connection, which stays open.
        /// </summary>
        public override string GenerateCharacterId()
        {
            // Generate and check existing
            string characterId = string.Empty;
            MySqlDataReader reader = null;
            MySqlConnection connection = null;
            bool haveSameId;
            do
            {
                haveSameId = false;
                characterId = Guid.NewGuid().ToString();
                connection = CreateNewConnection();
                // A GUID in its default format is 36 characters of hex digits and hyphens, and it
                // is written directly into the LIKE literal.
                reader = CreateLoadExecuteReader("SELECT characterId FROM " + CharacterTable + " WHERE characterId LIKE '" + characterId + "' LIMIT 1;\n", connection);
                // If can read means have some row on db
                haveSameId = reader != null && reader.Read();
                // The reader is closed before the connection is handed back. On a connection that
                // stays open, such as the transaction connection, an open reader would keep later
                // commands from running.
                reader.Close();
                RemoveAndCloseConnection(connection);
            } while (haveSameId);
            return characterId;
        }

        /// <summary>
        /// Same loop as GenerateCharacterId, but it checks for collisions against InventoryTable.
        /// </summary>
        public override string GenerateItemId()
        {
            // Generate and check existing
            string itemId = string.Empty;
            MySqlDataReader reader = null;
            MySqlConnection connection = null;
            bool haveSameId;
            do
            {
                haveSameId = false;
                itemId = Guid.NewGuid().ToString();
                connection = CreateNewConnection();
                reader = CreateLoadExecuteReader("SELECT itemId FROM " + InventoryTable + " WHERE itemId LIKE '" + itemId + "' LIMIT 1;\n", connection);
                // If can read means have some row on db
                haveSameId = reader != null && reader.Read();
                reader.Close();
                RemoveAndCloseConnection(connection);
            } while (haveSameId);
            return itemId;
        }

        /// <summary>
        /// Same loop as GenerateCharacterId, but it checks for collisions against PlayerTable.
        /// </summary>
        public override string GeneratePlayerId()
        {
            // Generate and check existing
            string playerId = string.Empty;
            MySqlDataReader reader = null;
            MySqlConnection connection = null;
            bool haveSameId;
            do
            {
                haveSameId = false;
                playerId = Guid.NewGuid().ToString();
                connection = CreateNewConnection();
                reader = CreateLoadExecuteReader("SELECT playerId FROM " + PlayerTable + " WHERE playerId LIKE '" + playerId + "' LIMIT 1;\n", connection);
                // If can read means have some row on db
                haveSameId = reader != null && reader.Read();
                reader.Close();
                RemoveAndCloseConnection(connection);
            } while (haveSameId);
            return playerId;
        }

        /// <summary>
        /// Returns a fresh GUID string without checking the database for duplicates.
        /// </summary>
        public override string GenerateLoginToken()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public override PlayerDatabase GetOfflinePlayer()
        {
            return null;
        }

        /// <summary>
        /// Loads nothing and reports success straight away.
        /// </summary>
        public override void LoadLoginServerRequireDatabases(Action<DatabaseResult> result = null)
        {
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Loads nothing and reports success straight away.
        /// </summary>
        public override void LoadGameServerRequireDatabases(Action<DatabaseResult> result = null)
        {
            if (result != null)
                result(DatabaseResult.SUCCESS);
        }

        /// <summary>
        /// Runs a query that is already built and returns an open reader, which the caller must
        /// close. When no connection is passed, one is opened and tracked in allConnections, but it
        /// is not returned to the caller.
        /// </summary>
        public MySqlDataReader CreateLoadExecuteReader(string str, MySqlConnection connection = null)
        {
            if (connection == null)
                connection = CreateNewConnection();
            MySqlCommand selectSQL = connection.CreateCommand();
            selectSQL.CommandText = str;
            return selectSQL.ExecuteReader();
        }

        /// <summary>
        /// Same as the overload above but binds the given parameters, so values travel separately
        /// from the SQL text.
        /// </summary>
        public MySqlDataReader CreateLoadExecuteReader(string str, MySqlConnection connection, params MySqlParameter[] parameters)
        {
            if (connection == null)
                connection = CreateNewConnection();
            MySqlCommand selectSQL = connection.CreateCommand();
            selectSQL.CommandText = str;
            selectSQL.Parameters.AddRange(parameters);
            return selectSQL.ExecuteReader();
        }

        /// <summary>
        /// A null value is replaced with an empty string. For example, a hotkey with no
        /// activateSkillDataName stores '' in that column rather than NULL.
        /// </summary>
        private static MySqlParameter CreateParameter(string name, object value)
        {
            return new MySqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Every parameter added through this helper goes through CreateParameter, so no parameter
        /// added here is ever bound as SQL NULL.
        /// </summary>
        private static void AddParameter(MySqlCommand cmd, string name, object value)
        {
            cmd.Parameters.Add(CreateParameter(name, value));
        }
        #endregion

        #region Get Datas
        /// <summary>
        /// Passes null to the callback when no row matches, otherwise the first matching row.
        /// </summary>
        public override void GetPlayer(string playerId, Action<PlayerDatabase> result = null)
        {
            PlayerDatabase player = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + PlayerTable + " WHERE playerId LIKE @playerId LIMIT 1;\n", connection,
                CreateParameter("@playerId", playerId));
            // ExecuteReader throws rather than returning null on failure, so this branch mainly
            // guards the Read and Close calls below.
            if (reader != null)
            {
                if (reader.Read())
                    player = ReadPlayerRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(player);
        }

        /// <summary>
        /// Passes null to the callback when no character row matches.
        /// </summary>
        public override void GetCharacter(string characterId, Action<CharacterDatabase> result = null)
        {
            CharacterDatabase character = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + CharacterTable + " WHERE characterId LIKE @characterId LIMIT 1;\n", connection,
                CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                if (reader.Read())
                    character = ReadCharacterRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(character);
        }

        /// <summary>
        /// Looks up one skill by characterId and dataName; null when absent.
        /// </summary>
        public override void GetSkillLevel(string characterId, string dataName, Action<CharacterSkillLevelDatabase> result = null)
        {
            CharacterSkillLevelDatabase skillLevel = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + CharacterSkillTable + " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n", connection,
                CreateParameter("@characterId", characterId), CreateParameter("@dataName", dataName));
            if (reader != null)
            {
                if (reader.Read())
                    skillLevel = ReadCharacterSkillLevelRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(skillLevel);
        }

        /// <summary>
        /// Reads by itemId alone, without checking equippedPosition, so it returns the row whether
        /// or not the item is equipped.
        /// </summary>
        public override void GetEquipment(string itemId, Action<CharacterItemDatabase> result = null)
        {
            CharacterItemDatabase item = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + InventoryTable + " WHERE itemId LIKE @itemId LIMIT 1;\n", connection,
                CreateParameter("@itemId", itemId));
            if (reader != null)
            {
                if (reader.Read())
                    item = ReadCharacterItemRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(item);
        }

        /// <summary>
        /// Same query as GetEquipment; the item's equipped state is not checked here.
        /// </summary>
        public override void GetInventory(string itemId, Action<CharacterItemDatabase> result = null)
        {
            CharacterItemDatabase item = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + InventoryTable + " WHERE itemId LIKE @itemId LIMIT 1;\n", connection,
                CreateParameter("@itemId", itemId));
            if (reader != null)
            {
                if (reader.Read())
                    item = ReadCharacterItemRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(item);
        }

        /// <summary>
        /// Looks up one hotkey by characterId and keyId; null when absent.
        /// </summary>
        public override void GetHotKey(string characterId, string keyId, Action<CharacterHotKeyDatabase> result = null)
        {
            CharacterHotKeyDatabase hotkey = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + HotKeyTable + " WHERE characterId LIKE @characterId AND keyId LIKE @keyId LIMIT 1;\n", connection,
                CreateParameter("@characterId", characterId), CreateParameter("@keyId", keyId));
            if (reader != null)
            {
                if (reader.Read())
                    hotkey = ReadCharacterHotKeyRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(hotkey);
        }

        /// <summary>
        /// Looks up one quest by characterId and dataName; null when absent.
        /// </summary>
        public override void GetQuest(string characterId, string dataName, Action<CharacterQuestDatabase> result = null)
        {
            CharacterQuestDatabase quest = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + QuestTable + " WHERE characterId LIKE @characterId AND dataName LIKE @dataName LIMIT 1;\n", connection,
                CreateParameter("@characterId", characterId), CreateParameter("@dataName", dataName));
            if (reader != null)
            {
                if (reader.Read())
                    quest = ReadCharacterQuestRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(quest);
        }

        /// <summary>
        /// Collects all of a player's characters into a dictionary keyed by Id. An empty
        /// dictionary, not null, is passed when none are found.
        /// </summary>
        public override void GetCharactersByPlayerId(string playerId, Action<Dictionary<string, CharacterDatabase>> result = null)
        {
            var characters = new Dictionary<string, CharacterDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + CharacterTable + " WHERE playerId LIKE @playerId;\n", connection,
                CreateParameter("@playerId", playerId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var character = ReadCharacterRow(reader);
                    // Dictionary.Add throws ArgumentException if two rows produce the same Id.
                    characters.Add(character.Id, character);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(characters);
        }

        /// <summary>
        /// Collects every skill row for the character, keyed by each object's Id.
        /// </summary>
        public override void GetSkillLevelsByCharacterId(string characterId, Action<Dictionary<string, CharacterSkillLevelDatabase>> result = null)
        {
            var skillLevels = new Dictionary<string, CharacterSkillLevelDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + CharacterSkillTable + " WHERE characterId LIKE @characterId;\n", connection,
                CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var skillLevel = ReadCharacterSkillLevelRow(reader);
                    skillLevels.Add(skillLevel.Id, skillLevel);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(skillLevels);
        }

        /// <summary>
        /// Returns every row for the character whose equippedPosition differs from None.
        /// </summary>
        public override void GetEquipmentsByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null)
        {
            var items = new Dictionary<string, CharacterItemDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            // The None value is compared as a quoted literal. GetInventoryByCharacterId uses =
            // with the same value, so the two queries divide a character's item rows with no
            // overlap.
            reader = CreateLoadExecuteReader("SELECT * FROM " + InventoryTable + " WHERE characterId LIKE @characterId AND equippedPosition!='"
                + (int)ItemData.EquipablePosition.None + "';\n", connection, CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var item = ReadCharacterItemRow(reader);
                    items.Add(item.Id, item);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(items);
        }

        /// <summary>
        /// Returns only rows whose equippedPosition equals None, the counterpart of
        /// GetEquipmentsByCharacterId.
        /// </summary>
        public override void GetInventoryByCharacterId(string characterId, Action<Dictionary<string, CharacterItemDatabase>> result = null)
        {
            var items = new Dictionary<string, CharacterItemDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + InventoryTable + " WHERE characterId LIKE @characterId AND equippedPosition='"
                + (int)ItemData.EquipablePosition.None + "';\n", connection, CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var item = ReadCharacterItemRow(reader);
                    items.Add(item.Id, item);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(items);
        }

        /// <summary>
        /// Collects every hotkey row for the character, keyed by each object's Id.
        /// </summary>
        public override void GetHotKeysByCharacterId(string characterId, Action<Dictionary<string, CharacterHotKeyDatabase>> result = null)
        {
            var hotkeys = new Dictionary<string, CharacterHotKeyDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + HotKeyTable + " WHERE characterId LIKE @characterId;\n", connection,
                CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var hotkey = ReadCharacterHotKeyRow(reader);
                    hotkeys.Add(hotkey.Id, hotkey);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(hotkeys);
        }

        /// <summary>
        /// Collects every quest row for the character, keyed by each object's Id; progress is
        /// parsed per row.
        /// </summary>
        public override void GetQuestsByCharacterId(string characterId, Action<Dictionary<string, CharacterQuestDatabase>> result = null)
        {
            var quests = new Dictionary<string, CharacterQuestDatabase>();
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + QuestTable + " WHERE characterId LIKE @characterId;\n", connection,
                CreateParameter("@characterId", characterId));
            if (reader != null)
            {
                while (reader.Read())
                {
                    var quest = ReadCharacterQuestRow(reader);
                    quests.Add(quest.Id, quest);
                }
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(quests);
        }
        #endregion

        #region Check Existing/Valid Functions
        /// <summary>
        /// Compares username and password with exact equality against the stored columns. It
        /// reports true when at least one player row matches both.
        /// </summary>
        public override void IsValidUsernameAndPassword(string username, string password, Action<bool> result = null)
        {
            bool isValid = false;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT playerId FROM " + PlayerTable + " WHERE username=@username AND password=@password LIMIT 1;\n", connection,
                CreateParameter("@username", username), CreateParameter("@password", password));
            if (reader != null)
            {
                // If can read means have some row on db
                isValid = reader.Read();
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(isValid);
        }

        /// <summary>
        /// Uses exact equality on characterName across all players and reports true when any
        /// character already has that name.
        /// </summary>
        public override void IsCharacterNameExists(string characterName, Action<bool> result = null)
        {
            bool isExists = false;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT characterId FROM " + CharacterTable + " WHERE characterName=@characterName LIMIT 1;\n", connection,
                CreateParameter("@characterName", characterName));
            if (reader != null)
            {
                // If can read means have some row on db
                isExists = reader.Read();
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(isExists);
        }
        #endregion

        /// <summary>
        /// Looks a player up by exact username. null is passed to the callback when no row matches.
        /// </summary>
        public override void GetPlayerByUsername(string username, Action<PlayerDatabase> result = null)
        {
            PlayerDatabase player = null;
            MySqlDataReader reader = null;
            MySqlConnection connection = CreateNewConnection();
            reader = CreateLoadExecuteReader("SELECT * FROM " + PlayerTable + " WHERE username=@username LIMIT 1;\n", connection,
                CreateParameter("@username", username));
            if (reader != null)
            {
                if (reader.Read())
                    player = ReadPlayerRow(reader);
                reader.Close();
            }
            RemoveAndCloseConnection(connection);
            if (result != null)
                result(player);
        }
    }
}
