/*
 * Holds one character's saved state (plain stats and position fields, plus five record collections
 * for inventory, equipment, skill levels, hot keys and quests) and moves it between LiteDB
 * documents, JSON strings and a live PlayerCharacterHandler. UpdateRequireDatabases asks
 * GlobalNetworkManager.DatabaseHandler for each collection by characterId. Each reply replaces its
 * collection and sets a flag, and the optional callback runs once all five flags are set. For
 * JSON, the collections are copied into public list fields before JsonUtility writes, and copied
 * back after it reads; the lists are then dropped. SetupToCharacterHandler applies the record to a
 * handler, and UpdateFromCharacterHandler reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LiteDB;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// JsonUtility serializes the public fields of this Serializable class, including the temporary
    /// lists. The Bson attributes on the properties below steer the LiteDB mapping instead.
    /// </summary>
    [Serializable]
    public class CharacterDatabase : DatabaseSchema,
        ICharacterIdentity,
        ICharacterStatus,
        ICharacterInventory,
        ICharacterMap
    {
        // Character data name for finding data from GameNetworkManagerConfig.CharacterDataMap
        public string dataName;

        // Character Identity
        public string characterId;
        public string playerId;
        public string characterName;

        // Character Stats
        public int level = 1;
        /// <summary>
        /// New records start at level 1; every other stat starts at its type default of zero.
        /// </summary>
        public int exp;
        public int addStr;
        public int addAgi;
        public int addInt;
        public int statusPoint;
        public int skillPoint;
        /// <summary>
        /// Vitals are kept as floats here but rounded up to ints when applied to a handler.
        /// </summary>
        public float currentHp;
        public float currentMana;
        public float currentFood;
        public float currentWater;

        // Character Inventory info
        public int money;

        // Player character map
        public string currentMap;
        /// <summary>
        /// Position fields are public so JsonUtility writes them; LiteDB sees them only through the
        /// string properties CurrentPositionJson and RespawnPositionJson.
        /// </summary>
        public Vector3 currentPosition;
        public bool isSetRespawnPosition;
        public string respawnMap;
        public Vector3 respawnPosition;
        public bool isCharacterSpawnedOnce;

        // Re-fields
        protected DatabaseCollection<CharacterItemDatabase> inventory;
        protected DatabaseCollection<CharacterItemDatabase> equipments;
        protected DatabaseCollection<CharacterSkillLevelDatabase> skillLevels;
        protected DatabaseCollection<CharacterHotKeyDatabase> hotKeys;
        protected DatabaseCollection<CharacterQuestDatabase> quests;
        // Temporary references
        protected CharacterStatusCalculation statusCalculation;

        // Temporary lists
        public List<CharacterSkillLevelDatabase> skillLevelList;
        public List<CharacterItemDatabase> inventoryList;
        public List<CharacterItemDatabase> equipmentList;
        public List<CharacterHotKeyDatabase> hotKeyList;
        public List<CharacterQuestDatabase> questList;

        /// <summary>
        /// Never returns null, because the collection is created on first access. The other four
        /// collection properties follow the same lazy pattern.
        /// </summary>
        [BsonIgnore]
        public DatabaseCollection<CharacterItemDatabase> Inventory
        {
            get
            {
                if (inventory == null)
                    inventory = new DatabaseCollection<CharacterItemDatabase>();
                return inventory;
            }
        }

        [BsonIgnore]
        public DatabaseCollection<CharacterItemDatabase> Equipments
        {
            get
            {
                if (equipments == null)
                    equipments = new DatabaseCollection<CharacterItemDatabase>();
                return equipments;
            }
        }

        [BsonIgnore]
        public DatabaseCollection<CharacterSkillLevelDatabase> SkillLevels
        {
            get
            {
                if (skillLevels == null)
                    skillLevels = new DatabaseCollection<CharacterSkillLevelDatabase>();
                return skillLevels;
            }
        }

        [BsonIgnore]
        public DatabaseCollection<CharacterHotKeyDatabase> HotKeys
        {
            get
            {
                if (hotKeys == null)
                    hotKeys = new DatabaseCollection<CharacterHotKeyDatabase>();
                return hotKeys;
            }
        }

        [BsonIgnore]
        public DatabaseCollection<CharacterQuestDatabase> Quests
        {
            get
            {
                if (quests == null)
                    quests = new DatabaseCollection<CharacterQuestDatabase>();
                return quests;
            }
        }

        /// <summary>
        /// Resolved from the global map by DataName on every read, so changing DataName changes the
        /// result at once.
        /// </summary>
        [BsonIgnore]
        public CharacterData Data
        {
            get { return GameNetworkManagerConfig.CharacterDataMap[DataName]; }
        }

        /// <summary>
        /// Each read refreshes the shared calculator with the current data, level, added stats and
        /// a freshly converted list of Equipments, so changes since the last read are picked up.
        /// Because the instance is shared, a reference kept from an earlier read also sees these
        /// updates.
        /// </summary>
        [BsonIgnore]
        public CharacterStatusCalculation StatusCalculation
        {
            get
            {
                if (statusCalculation == null)
                    statusCalculation = new CharacterStatusCalculation();
                List<CharacterItem> equipments = new List<CharacterItem>();
                foreach (var equipment in Equipments.Values)
                {
                    equipments.Add(CharacterItemDatabase.ConvertToCharacterItem(equipment));
                }
                statusCalculation.characterData = Data;
                statusCalculation.level = Level;
                statusCalculation.addStr = AddStr;
                statusCalculation.addAgi = AddAgi;
                statusCalculation.addInt = AddInt;
                statusCalculation.equipments = equipments;
                return statusCalculation;
            }
        }

        /// <summary>
        /// The LiteDB key is the character id itself, and setting Id sets CharacterId.
        /// </summary>
        [BsonId]
        public override string Id
        {
            get { return CharacterId; }
            set { CharacterId = value; }
        }

        public string DataName
        {
            get { return dataName; }
            set { dataName = value; }
        }

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }

        public string CharacterName
        {
            get { return characterName; }
            set { characterName = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        public int Exp
        {
            get { return exp; }
            set { exp = value; }
        }

        public int AddStr
        {
            get { return addStr; }
            set { addStr = value; }
        }

        public int AddAgi
        {
            get { return addAgi; }
            set { addAgi = value; }
        }

        public int AddInt
        {
            get { return addInt; }
            set { addInt = value; }
        }

        public int StatusPoint
        {
            get { return statusPoint; }
            set { statusPoint = value; }
        }

        public int SkillPoint
        {
            get { return skillPoint; }
            set { skillPoint = value; }
        }

        public float CurrentHp
        {
            get { return currentHp; }
            set { currentHp = value; }
        }

        public float CurrentMana
        {
            get { return currentMana; }
            set { currentMana = value; }
        }

        public float CurrentFood
        {
            get { return currentFood; }
            set { currentFood = value; }
        }

        public float CurrentWater
        {
            get { return currentWater; }
            set { currentWater = value; }
        }

        public int Money
        {
            get { return money; }
            set { money = value; }
        }

        public string CurrentMap
        {
            get { return currentMap; }
            set { currentMap = value; }
        }

        [BsonIgnore]
        public Vector3 CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        /// <summary>
        /// Stores the Vector3 as a JsonUtility object string with x, y and z members. This string,
        /// not the ignored Vector3 property, is what LiteDB maps; assigning a malformed string
        /// makes FromJson throw.
        /// </summary>
        public string CurrentPositionJson
        {
            get { return JsonUtility.ToJson(CurrentPosition); }
            set { CurrentPosition = JsonUtility.FromJson<Vector3>(value); }
        }

        public bool IsSetRespawnPosition
        {
            get { return isSetRespawnPosition; }
            set { isSetRespawnPosition = value; }
        }

        public string RespawnMap
        {
            get { return respawnMap; }
            set { respawnMap = value; }
        }

        [BsonIgnore]
        public Vector3 RespawnPosition
        {
            get { return respawnPosition; }
            set { respawnPosition = value; }
        }

        /// <summary>
        /// Same string bridge as CurrentPositionJson, for the respawn point.
        /// </summary>
        public string RespawnPositionJson
        {
            get { return JsonUtility.ToJson(RespawnPosition); }
            set { RespawnPosition = JsonUtility.FromJson<Vector3>(value); }
        }

        public bool IsCharacterSpawnedOnce
        {
            get { return isCharacterSpawnedOnce; }
            set { isCharacterSpawnedOnce = value; }
        }

        /// <summary>
        /// One flag per collection, set by its load callback and reset to false by
        /// UpdateRequireDatabases.
        /// </summary>
        protected bool isInventoryLoaded;
        protected bool isEquipmentsLoaded;
        protected bool isSkillLevelsLoaded;
        protected bool isHotKeysLoaded;
        protected bool isQuestsLoaded;
        /// <summary>
        /// True only when all five loads have replied since the last reset; before any load, every
        /// flag is false.
        /// </summary>
        public bool IsAllRequireDatabaseLoaded()
        {
            return isInventoryLoaded &&
                isEquipmentsLoaded &&
                isSkillLevelsLoaded &&
                isHotKeysLoaded &&
                isQuestsLoaded;
        }

        /// <summary>
        /// Runs the pending callback only when all five flags are set, then clears it, so each
        /// UpdateRequireDatabases call fires its callback at most once. With no callback pending, a
        /// finished load does nothing further here.
        /// </summary>
        protected void ValidateAllRequireDatabase()
        {
            if (IsAllRequireDatabaseLoaded() && onUpdateRequireDatabasesDone != null)
            {
                onUpdateRequireDatabasesDone();
                onUpdateRequireDatabasesDone = null;
            }
        }

        /// <summary>
        /// Pending completion callback; null when nothing is waiting.
        /// </summary>
        protected Action onUpdateRequireDatabasesDone;
        /// <summary>
        /// Storing the callback first matters: a handler that answers synchronously would otherwise
        /// call Validate before the callback exists. The loaded flags are reset, so a second call
        /// fires the callback only once all five collections have been loaded again.
        /// </summary>
        public void UpdateRequireDatabases(Action onDone = null)
        {
            onUpdateRequireDatabasesDone = onDone;
            isInventoryLoaded = isEquipmentsLoaded = isSkillLevelsLoaded = isHotKeysLoaded = isQuestsLoaded = false;
            // The five requests go out back to back, and whichever reply sets the last flag
            // triggers onDone.
            UpdateInventoryFromDatabase();
            UpdateEquipmentsFromDatabase();
            UpdateSkillLevelsFromDatabase();
            UpdateHotKeysFromDatabase();
            UpdateQuestsFromDatabase();
        }

        /// <summary>
        /// Requests this characterId's inventory, so characterId must be set first. The reply
        /// clears the collection before refilling it, so records missing from the result are
        /// removed. Called on its own, it still runs ValidateAllRequireDatabase, so a callback
        /// waiting only on this flag fires from here.
        /// </summary>
        public void UpdateInventoryFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetInventoryByCharacterId(characterId, (result) =>
            {
                if (inventory == null)
                    inventory = new DatabaseCollection<CharacterItemDatabase>();
                inventory.Clear();
                foreach (var item in result.Values)
                {
                    inventory.SaveRecord(item);
                }
                isInventoryLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        /// <summary>
        /// Same replace-and-flag pattern as UpdateInventoryFromDatabase, for equipped items and
        /// isEquipmentsLoaded.
        /// </summary>
        public void UpdateEquipmentsFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetEquipmentsByCharacterId(characterId, (result) =>
            {
                if (equipments == null)
                    equipments = new DatabaseCollection<CharacterItemDatabase>();
                equipments.Clear();
                foreach (var equipment in result.Values)
                {
                    equipments.SaveRecord(equipment);
                }
                isEquipmentsLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        /// <summary>
        /// Same pattern again, filling skillLevels and setting isSkillLevelsLoaded.
        /// </summary>
        public void UpdateSkillLevelsFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetSkillLevelsByCharacterId(characterId, (result) =>
            {
                if (skillLevels == null)
                    skillLevels = new DatabaseCollection<CharacterSkillLevelDatabase>();
                skillLevels.Clear();
                foreach (var skillLevel in result.Values)
                {
                    skillLevels.SaveRecord(skillLevel);
                }
                isSkillLevelsLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        /// <summary>
        /// Same pattern again, filling hotKeys and setting isHotKeysLoaded.
        /// </summary>
        public void UpdateHotKeysFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetHotKeysByCharacterId(characterId, (result) =>
            {
                if (hotKeys == null)
                    hotKeys = new DatabaseCollection<CharacterHotKeyDatabase>();
                hotKeys.Clear();
                foreach (var hotKey in result.Values)
                {
                    hotKeys.SaveRecord(hotKey);
                }
                isHotKeysLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        /// <summary>
        /// Same pattern again, filling quests and setting isQuestsLoaded.
        /// </summary>
        public void UpdateQuestsFromDatabase()
        {
            var dbHandler = GlobalNetworkManager.DatabaseHandler;
            dbHandler.GetQuestsByCharacterId(characterId, (result) =>
            {
                if (quests == null)
                    quests = new DatabaseCollection<CharacterQuestDatabase>();
                quests.Clear();
                foreach (var quest in result.Values)
                {
                    quests.SaveRecord(quest);
                }
                isQuestsLoaded = true;
                ValidateAllRequireDatabase();
            });
        }

        /// <summary>
        /// Snapshots each collection's values into the public lists so JsonUtility can write them;
        /// ToJson calls this right before serializing.
        /// </summary>
        public void CreateTemporaryLists()
        {
            inventoryList = Inventory.ToValuesList();
            equipmentList = Equipments.ToValuesList();
            skillLevelList = SkillLevels.ToValuesList();
            hotKeyList = HotKeys.ToValuesList();
            questList = Quests.ToValuesList();
        }

        /// <summary>
        /// A null list leaves its collection untouched, while a non-null list, even an empty one,
        /// replaces the collection's contents. FromJson relies on this after JsonUtility has filled
        /// the lists.
        /// </summary>
        public void LoadFromTemporaryLists()
        {
            if (inventoryList != null)
            {
                Inventory.Clear();
                Inventory.SaveList(inventoryList);
            }
            if (equipmentList != null)
            {
                Equipments.Clear();
                Equipments.SaveList(equipmentList);
            }
            if (skillLevelList != null)
            {
                SkillLevels.Clear();
                SkillLevels.SaveList(skillLevelList);
            }
            if (hotKeyList != null)
            {
                HotKeys.Clear();
                HotKeys.SaveList(hotKeyList);
            }
            if (questList != null)
            {
                Quests.Clear();
                Quests.SaveList(questList);
            }
        }

        /// <summary>
        /// Empties and then drops each list, so the JSON-only copies do not linger beside the
        /// collections.
        /// </summary>
        public void ClearTemporaryLists()
        {
            if (inventoryList != null)
            {
                inventoryList.Clear();
                inventoryList = null;
            }
            if (equipmentList != null)
            {
                equipmentList.Clear();
                equipmentList = null;
            }
            if (skillLevelList != null)
            {
                skillLevelList.Clear();
                skillLevelList = null;
            }
            if (hotKeyList != null)
            {
                hotKeyList.Clear();
                hotKeyList = null;
            }
            if (questList != null)
            {
                questList.Clear();
                questList = null;
            }
        }

        /// <summary>
        /// Any exception from parsing or rebuilding is logged and turned into a false result, with
        /// data set to null.
        /// </summary>
        public static bool TryParseFromJson(string json, out CharacterDatabase data)
        {
            try
            {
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

        /// <summary>
        /// JsonUtility fills only the public fields and lists; the collections are then rebuilt
        /// from the lists, and the lists are dropped. Clearing before loading would leave the
        /// collections unrebuilt, so the order matters.
        /// </summary>
        public static CharacterDatabase FromJson(string json)
        {
            CharacterDatabase data = JsonUtility.FromJson<CharacterDatabase>(json);
            data.LoadFromTemporaryLists();
            data.ClearTemporaryLists();
            return data;
        }

        /// <summary>
        /// A null character yields null rather than an exception. The lists exist only during the
        /// JsonUtility call, so the JSON includes the collections while the object is left with
        /// null lists afterwards.
        /// </summary>
        public static string ToJson(CharacterDatabase character)
        {
            if (character != null)
            {
                character.CreateTemporaryLists();
                var json = JsonUtility.ToJson(character);
                character.ClearTemporaryLists();
                return json;
            }
            return null;
        }

        /// <summary>
        /// Copies every stored value onto the given instance and returns that same instance. Its
        /// collections are cleared first, so records it held before are replaced rather than
        /// merged. The load flags are not copied, so a fresh clone reports
        /// IsAllRequireDatabaseLoaded as false.
        /// </summary>
        public CharacterDatabase Clone(CharacterDatabase data)
        {
            data.DataName = DataName;
            data.CharacterId = CharacterId;
            data.PlayerId = PlayerId;
            data.CharacterName = CharacterName;
            data.Level = Level;
            data.Exp = Exp;
            data.AddStr = AddStr;
            data.AddAgi = AddAgi;
            data.AddInt = AddInt;
            data.StatusPoint = StatusPoint;
            data.SkillPoint = SkillPoint;
            data.CurrentHp = CurrentHp;
            data.CurrentMana = CurrentMana;
            data.CurrentFood = CurrentFood;
            data.CurrentWater = CurrentWater;
            data.Money = Money;
            data.currentMap = currentMap;
            data.currentPosition = currentPosition;
            data.isSetRespawnPosition = isSetRespawnPosition;
            data.respawnMap = respawnMap;
            data.respawnPosition = respawnPosition;
            data.isCharacterSpawnedOnce = isCharacterSpawnedOnce;
            data.Inventory.Clear();
            // The field is non-null here because the Inventory access on the line above has just
            // created it.
            data.inventory.SaveList(Inventory.ToValuesList());
            data.Equipments.Clear();
            data.Equipments.SaveList(Equipments.ToValuesList());
            data.SkillLevels.Clear();
            data.SkillLevels.SaveList(SkillLevels.ToValuesList());
            data.HotKeys.Clear();
            data.HotKeys.SaveList(HotKeys.ToValuesList());
            data.Quests.Clear();
            data.Quests.SaveList(Quests.ToValuesList());
            return data;
        }

        /// <summary>
        /// Copies onto a new instance, so its constructor defaults such as level 1 are all
        /// overwritten.
        /// </summary>
        public CharacterDatabase Clone()
        {
            return Clone(new CharacterDatabase());
        }

        /// <summary>
        /// Pushes the record onto a live handler: identity and stats first, then learned skills are
        /// initialised before items, equipment, skill levels, hot keys and quests are added. Empty
        /// converted entries are skipped, and each equipment piece goes back into its stored
        /// EquippedPosition.
        /// </summary>
        public void SetupToCharacterHandler(PlayerCharacterHandler characterHandler)
        {
            characterHandler.DataName = DataName;
            characterHandler.CharacterId = CharacterId;
            characterHandler.PlayerId = PlayerId;
            characterHandler.Status.CharacterName = CharacterName;
            characterHandler.Status.Level = Level;
            characterHandler.Status.Exp = Exp;
            characterHandler.Status.AddStr = AddStr;
            characterHandler.Status.AddAgi = AddAgi;
            characterHandler.Status.AddInt = AddInt;
            characterHandler.Status.StatusPoint = StatusPoint;
            characterHandler.Status.SkillPoint = SkillPoint;
            // Rounded up, so a stored CurrentHp of 12.2 applies as 13.
            characterHandler.Status.StatusCurrentHp = Mathf.CeilToInt(CurrentHp);
            characterHandler.Status.StatusCurrentMana = Mathf.CeilToInt(CurrentMana);
            characterHandler.Status.StatusCurrentFood = Mathf.CeilToInt(CurrentFood);
            characterHandler.Status.StatusCurrentWater = Mathf.CeilToInt(CurrentWater);
            characterHandler.Inventory.Money = Money;
            // Only the position is applied; currentMap is not used by this method.
            characterHandler.transform.position = currentPosition;
            characterHandler.isSetRespawnPosition = isSetRespawnPosition;
            characterHandler.respawnMap = respawnMap;
            characterHandler.respawnPosition = respawnPosition;
            characterHandler.isCharacterSpawnedOnce = isCharacterSpawnedOnce;

            // Setup learn skills
            characterHandler.Skills.InitLearnSkills();

            // Fill Inventory
            foreach (var inventory in Inventory.Values)
            {
                CharacterItem characterItem = CharacterItemDatabase.ConvertToCharacterItem(inventory);
                // ConvertToCharacterItem returns CharacterItem.Empty for a null record, and this
                // check skips it.
                if (!characterItem.IsEmpty())
                    characterHandler.Inventory.AddItem(characterItem);
            }

            // Fill Equipments
            foreach (var equipment in Equipments.Values)
            {
                CharacterItem characterItem = CharacterItemDatabase.ConvertToCharacterItem(equipment);
                if (!characterItem.IsEmpty())
                    characterHandler.Equipment.DoEquip(characterItem, characterItem.EquippedPosition);
            }

            // Fill Skill levels
            foreach (var learnSkill in SkillLevels.Values)
            {
                // UpdateEquipmentSkills runs after this loop, once both equipment and learned
                // skill levels are in place on the handler.
                characterHandler.Skills.DoAddSkillLevelWithoutValidate(learnSkill.dataName, learnSkill.level);
            }

            // Update equipment skill
            characterHandler.Skills.UpdateEquipmentSkills();

            // Fill HotKeys
            foreach (var hotKey in HotKeys.Values)
            {
                CharacterHotKey characterHotKey = CharacterHotKeyDatabase.ConvertToCharacterHotKey(hotKey);
                if (!characterHotKey.IsEmpty())
                    characterHandler.HotKeys.DoSetHotKey(characterHotKey);
            }

            // Fill Quests
            foreach (var quest in Quests.Values)
            {
                CharacterQuest characterQuest = CharacterQuestDatabase.ConvertToCharacterQuest(quest);
                if (!characterQuest.IsEmpty())
                    characterHandler.Quests.AddQuest(characterQuest);
            }
        }

        /// <summary>
        /// Reverse of SetupToCharacterHandler; a null handler leaves the record unchanged. Each
        /// collection is cleared and rebuilt from the handler's non-empty entries, so items,
        /// skills, keys and quests removed in play also vanish from the record.
        /// </summary>
        public void UpdateFromCharacterHandler(PlayerCharacterHandler characterHandler)
        {
            if (characterHandler != null)
            {
                DataName = characterHandler.DataName;
                CharacterId = characterHandler.CharacterId;
                PlayerId = characterHandler.PlayerId;
                CharacterName = characterHandler.Status.CharacterName;
                Level = characterHandler.Status.Level;
                Exp = characterHandler.Status.Exp;
                AddStr = characterHandler.Status.AddStr;
                AddAgi = characterHandler.Status.AddAgi;
                AddInt = characterHandler.Status.AddInt;
                StatusPoint = characterHandler.Status.StatusPoint;
                SkillPoint = characterHandler.Status.SkillPoint;
                CurrentHp = characterHandler.Status.StatusCurrentHp;
                CurrentMana = characterHandler.Status.StatusCurrentMana;
                CurrentFood = characterHandler.Status.StatusCurrentFood;
                CurrentWater = characterHandler.Status.StatusCurrentWater;
                Money = characterHandler.Inventory.Money;
                isSetRespawnPosition = characterHandler.isSetRespawnPosition;
                respawnMap = characterHandler.respawnMap;
                respawnPosition = characterHandler.respawnPosition;
                isCharacterSpawnedOnce = characterHandler.isCharacterSpawnedOnce;
                // Set current position
                currentMap = GameNetworkManager.Singleton.MapScene;
                currentPosition = characterHandler.transform.position;
                // Update Inventory
                Inventory.Clear();
                foreach (CharacterItem characterItem in characterHandler.Inventory.Items)
                {
                    if (characterItem.IsEmpty())
                        continue;
                    CharacterItemDatabase dbCharacterItem = CharacterItemDatabase.ConvertFromCharacterItem(characterItem);
                    Inventory.SaveRecord(dbCharacterItem);
                }
                // Update equipped items
                Equipments.Clear();
                foreach (CharacterItem characterItem in characterHandler.Equipment.Equipments)
                {
                    if (characterItem.IsEmpty())
                        continue;
                    CharacterItemDatabase dbCharacterItem = CharacterItemDatabase.ConvertFromCharacterItem(characterItem);
                    Equipments.SaveRecord(dbCharacterItem);
                }
                // Update learned skills
                SkillLevels.Clear();
                foreach (CharacterSkill characterSkill in characterHandler.Skills.LearnSkills)
                {
                    if (characterSkill.IsEmpty())
                        continue;
                    // Skill records are built inline rather than through a converter. characterId
                    // comes from this record, just copied from the handler, so the derived Id
                    // takes the form characterId_dataName.
                    CharacterSkillLevelDatabase dbCharacterSkill = new CharacterSkillLevelDatabase();
                    dbCharacterSkill.characterId = CharacterId;
                    dbCharacterSkill.dataName = characterSkill.dataName;
                    dbCharacterSkill.level = characterSkill.level;
                    SkillLevels.SaveRecord(dbCharacterSkill);
                }
                // Update hot key
                HotKeys.Clear();
                foreach (CharacterHotKey characterHotKey in characterHandler.HotKeys.HotKeys)
                {
                    if (characterHotKey.IsEmpty())
                        continue;
                    CharacterHotKeyDatabase dbCharacterHotKey = CharacterHotKeyDatabase.ConvertFromCharacterHotKey(characterHotKey);
                    HotKeys.SaveRecord(dbCharacterHotKey);
                }
                // Update quests
                Quests.Clear();
                foreach (CharacterQuest characterQuest in characterHandler.Quests.Quests)
                {
                    if (characterQuest.IsEmpty())
                        continue;
                    CharacterQuestDatabase dbCharacterQuest = CharacterQuestDatabase.ConvertFromCharacterQuest(characterQuest);
                    Quests.SaveRecord(dbCharacterQuest);
                }
            }
        }

        /// <summary>
        /// With a null handler, the result is a default record at level 1 with no identity set.
        /// </summary>
        public static CharacterDatabase CreateFromCharacterHandler(PlayerCharacterHandler characterHandler)
        {
            CharacterDatabase data = new CharacterDatabase();
            data.UpdateFromCharacterHandler(characterHandler);
            return data;
        }
    }
}
