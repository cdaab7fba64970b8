/*
 * Holds the game's inspector-set data and settings, and builds the lookup tables the rest of the
 * game reads by name. SetupPrototypes creates any missing network prototype objects under the
 * global manager's prototype container and registers them with ClientScene. Each Setup...Map
 * method merges its inspector array with every matching asset found under Resources, then adds
 * each entry through the static Add...ToMap methods. The maps are static, so all instances share
 * them and they outlive any one config; the first entry added under a name wins. Adding character,
 * item or skill data also instantiates and registers the weapon damage it refers to, and character
 * setup also pulls in its skills and its NPC dialog quests.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public class GameNetworkManagerConfig
    {
        /// <summary>
        /// Fixed asset ids passed to NetworkHash128.Parse when the generated prototypes are
        /// registered with ClientScene; server and client need the same ids so a spawned object is
        /// matched to its prefab. The weapon damage id is not parsed directly: it is a prefix
        /// hashed together with each weapon damage name.
        /// </summary>
        public const string playerCharacterHandlerPrototypeAssetId = "_playerCharacterHandlerAssetId_";
        public const string npcHandlerPrototypeAssetId = "_npcHandlerAssetId_";
        public const string monsterHandlerPrototypeAssetId = "_monsterHandlerAssetId_";
        public const string itemDropPrototypeAssetId = "_itemDropAssetId_";
        public const string weaponDamagePrototypeAssetId = "_weaponDamageAssetId_";

        /// <summary>
        /// Prototype fields left unassigned are filled with generated objects by SetupPrototypes,
        /// and defaultWeaponDamage is chosen or generated by SetupWeaponDamageMap when unset.
        /// </summary>
        [Header("Game Data")]
        public PlayerCharacterHandler playerCharacterHandlerPrototype;
        public NpcHandler npcHandlerPrototype;
        public MonsterHandler monsterHandlerPrototype;
        public CharacterItemDrop itemDropPrototype;
        public CharacterWeaponDamage defaultWeaponDamage;
        public CharacterWeaponDamage[] weaponDamageList;
        public CharacterData[] characterDataList;
        public ItemData[] itemDataList;
        public ItemCraftData[] itemCraftDataList;
        public SkillData[] skillDataList;
        public QuestData[] questDataList;
        public int[] expList;
        #region Caching collections (Don't assign values to these)
        /// <summary>
        /// Static tables keyed by asset name. They stay empty until the Setup and Add methods run,
        /// and they are reached through the lazily created properties below.
        /// </summary>
        protected static Dictionary<string, CharacterWeaponDamage> weaponDamageMap;
        protected static Dictionary<string, CharacterData> characterDataMap;
        protected static Dictionary<string, ItemData> itemDataMap;
        protected static Dictionary<string, ItemCraftData> itemCraftDataMap;
        protected static Dictionary<string, SkillData> skillDataMap;
        protected static Dictionary<string, QuestData> questDataMap;
        #endregion

        [Header("Game Setting")]
        public int minInventoryCapacity = 50;
        public float aiRandomMovementDistance = 10f;
        public float npcTalkDistance = 1f;
        public float playerActiveDistance = 1f;
        public float playerDuelDistance = 5f;
        public float duelDuration = 60f;
        public float itemPickDistance = 1f;
        public float itemPickCoolDown = 0.5f;
        public float itemDropLifeTime = 10f;
        public int statusPointPerLevel = 5;
        public int skillPointPerLevel = 1;

        [Header("Survival Game Setting")]
        public bool enableSurvival = true;
        public float maxFood = 100f;
        public float maxWater = 100f;
        public float drainFood = 1f;
        public float drainWater = 0.5f;

        /// <summary>
        /// Creates the dictionary on first access, so callers never get null even before any Setup
        /// method has run; every map property below follows the same pattern.
        /// </summary>
        public static Dictionary<string, CharacterWeaponDamage> WeaponDamageMap
        {
            get
            {
                if (weaponDamageMap == null)
                    weaponDamageMap = new Dictionary<string, CharacterWeaponDamage>();
                return weaponDamageMap;
            }
        }

        public static Dictionary<string, CharacterData> CharacterDataMap
        {
            get
            {
                if (characterDataMap == null)
                    characterDataMap = new Dictionary<string, CharacterData>();
                return characterDataMap;
            }
        }

        public static Dictionary<string, ItemData> ItemDataMap
        {
            get
            {
                if (itemDataMap == null)
                    itemDataMap = new Dictionary<string, ItemData>();
                return itemDataMap;
            }
        }

        public static Dictionary<string, ItemCraftData> ItemCraftDataMap
        {
            get
            {
                if (itemCraftDataMap == null)
                    itemCraftDataMap = new Dictionary<string, ItemCraftData>();
                return itemCraftDataMap;
            }
        }

        public static Dictionary<string, SkillData> SkillDataMap
        {
            get
            {
                if (skillDataMap == null)
                    skillDataMap = new Dictionary<string, SkillData>();
                return skillDataMap;
            }
        }

        public static Dictionary<string, QuestData> QuestDataMap
        {
            get
            {
                if (questDataMap == null)
                    questDataMap = new Dictionary<string, QuestData>();
                return questDataMap;
            }
        }

        /// <summary>
        /// Fills each unset prototype field with a generated object, then registers all four with
        /// ClientScene's prefab table. The ContainsValue checks skip objects that are already
        /// registered, so calling this again does no harm. It must run after
        /// GlobalNetworkManager.Singleton exists, because generated prototypes are parented under
        /// its container.
        /// </summary>
        public void SetupPrototypes()
        {
            // Setup player character prototype
            if (playerCharacterHandlerPrototype == null)
            {
                playerCharacterHandlerPrototype = CreatePlayerCharacterHandlerPrototype("_characterHandlerPrototype_");
            }

            // Setup NPC prototype
            if (npcHandlerPrototype == null)
            {
                npcHandlerPrototype = CreateNpcHandlerPrototype("_npcHandlerPrototype_");
            }

            // Setup monster prototype
            if (monsterHandlerPrototype == null)
            {
                monsterHandlerPrototype = CreateMonsterHandlerPrototype("_monsterHandlerPrototype_");
            }

            // Setup item drop prototype
            if (itemDropPrototype == null)
            {
                itemDropPrototype = CreateItemDropPrototype("_itemDropPrototype_");
            }

            // Register prototypes
            if (!ClientScene.prefabs.ContainsValue(playerCharacterHandlerPrototype.gameObject))
            {
                ClientScene.RegisterPrefab(playerCharacterHandlerPrototype.gameObject, NetworkHash128.Parse(playerCharacterHandlerPrototypeAssetId));
            }

            if (!ClientScene.prefabs.ContainsValue(npcHandlerPrototype.gameObject))
            {
                ClientScene.RegisterPrefab(npcHandlerPrototype.gameObject, NetworkHash128.Parse(npcHandlerPrototypeAssetId));
            }

            if (!ClientScene.prefabs.ContainsValue(monsterHandlerPrototype.gameObject))
            {
                ClientScene.RegisterPrefab(monsterHandlerPrototype.gameObject, NetworkHash128.Parse(monsterHandlerPrototypeAssetId));
            }

            if (!ClientScene.prefabs.ContainsValue(itemDropPrototype.gameObject))
            {
                ClientScene.RegisterPrefab(itemDropPrototype.gameObject, NetworkHash128.Parse(itemDropPrototypeAssetId));
            }
        }

        /// <summary>
        /// Parents generated objects under the global manager's prototype container; this throws a
        /// NullReferenceException if GlobalNetworkManager.Singleton is not set yet.
        /// </summary>
        private static void SetNetworkManagerAsParent(Transform child)
        {
            child.SetParent(GlobalNetworkManager.Singleton.PrototypeContainer);
        }

        /// <summary>
        /// Builds the movement and transform-sync base shared by the player, NPC and monster
        /// prototypes; each caller then adds its own input controller and handler component on top.
        /// </summary>
        private static GameObject PrepareCharacterHandlerPrototype(string name)
        {
            GameObject prototype = new GameObject(name);
            SetNetworkManagerAsParent(prototype.transform);

            prototype.AddComponent<CharacterController>();
            prototype.AddComponent<SimpleCharacterMotor>();

            // NetworkTransform is a NetworkBehaviour, which requires a NetworkIdentity. Adding it
            // therefore also gives the object the identity that
            // CreatePlayerCharacterHandlerPrototype reads later.
            NetworkTransform networkTransform = prototype.AddComponent<NetworkTransform>();
            networkTransform.transformSyncMode = NetworkTransform.TransformSyncMode.SyncTransform;

            return prototype;
        }

        public static PlayerCharacterHandler CreatePlayerCharacterHandlerPrototype(string name)
        {
            GameObject prototype = PrepareCharacterHandlerPrototype(name);

            prototype.AddComponent<PlayerKeyInputController>();

            PlayerCharacterHandler result = prototype.AddComponent<PlayerCharacterHandler>();
            // Local player authority lets the owning client drive this object's synced transform;
            // the NPC and monster prototypes leave this at its default.
            result.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            return result;
        }

        public static NpcHandler CreateNpcHandlerPrototype(string name)
        {
            GameObject prototype = PrepareCharacterHandlerPrototype(name);

            prototype.AddComponent<AIInputController>();

            NpcHandler result = prototype.AddComponent<NpcHandler>();

            return result;
        }

        public static MonsterHandler CreateMonsterHandlerPrototype(string name)
        {
            GameObject prototype = PrepareCharacterHandlerPrototype(name);

            prototype.AddComponent<AIInputController>();

            MonsterHandler result = prototype.AddComponent<MonsterHandler>();

            return result;
        }

        /// <summary>
        /// Only CharacterItemDrop is added here; the item drop gets no CharacterController or
        /// NetworkTransform, unlike the character prototypes.
        /// </summary>
        public static CharacterItemDrop CreateItemDropPrototype(string name)
        {
            CharacterItemDrop result = new GameObject(name).AddComponent<CharacterItemDrop>();
            SetNetworkManagerAsParent(result.transform);
            return result;
        }

        /// <summary>
        /// SetupWeaponDamageMap calls this when no weapon damage asset exists at all. Here 1 and 60
        /// are the damage distance and angle given to the generated object.
        /// </summary>
        public static CharacterWeaponDamage CreateWeaponDamagePrototype(string name)
        {
            CharacterWeaponDamage result = new GameObject(name).AddComponent<CharacterWeaponDamage>();
            result.damageDistance = 1f;
            result.damageAngle = 60f;
            SetNetworkManagerAsParent(result.transform);
            return result;
        }

        /// <summary>
        /// Collects weapon damage from the inspector list and from every CharacterWeaponDamage
        /// under Resources, picks a default, and maps them all. Example: with an empty list and
        /// nothing in Resources, a generated prototype becomes the default and the map's only
        /// entry. With assets present and no default set, the first inspector entry becomes the
        /// default, or the first loaded asset if the inspector list is empty.
        /// </summary>
        public void SetupWeaponDamageMap()
        {
            List<CharacterWeaponDamage> dataList = new List<CharacterWeaponDamage>();
            // AddRange throws on a null array, so the inspector arrays must be assigned, even if
            // empty; the same holds in every Setup method below.
            dataList.AddRange(weaponDamageList);
            dataList.AddRange(Resources.LoadAll<CharacterWeaponDamage>(string.Empty));
            if (dataList.Count == 0)
            {
                if (defaultWeaponDamage == null)
                    defaultWeaponDamage = CreateWeaponDamagePrototype("_weaponDamagePrototype_");
            }
            else
            {
                if (defaultWeaponDamage == null)
                    defaultWeaponDamage = dataList[0];
                for (int i = 0; i < dataList.Count; ++i)
                {
                    AddWeaponDamageToMap(dataList[i]);
                }
            }
            // Adds the default last. If it was already one of the list entries, its name is
            // already mapped and this call does nothing. defaultWeaponDamage keeps pointing at the
            // source asset, not at the instantiated copy stored in the map.
            AddWeaponDamageToMap(defaultWeaponDamage);
        }

        /// <summary>
        /// Stores an instantiated copy rather than the asset itself, parents it under the prototype
        /// container, and registers it with ClientScene under an id derived from its name. Null
        /// input and names already in the map are ignored, so when two assets share a name,
        /// whichever was added first is kept.
        /// </summary>
        public static void AddWeaponDamageToMap(CharacterWeaponDamage weaponDamage)
        {
            if (weaponDamage != null)
            {
                if (!WeaponDamageMap.ContainsKey(weaponDamage.name))
                {
                    string assetId = weaponDamage.name;
                    CharacterWeaponDamage instantiatedWeaponDamage = Object.Instantiate(weaponDamage);
                    // Instantiate adds a "(Clone)" suffix to the copy's name, so the original name
                    // is restored to keep the object name equal to its map key.
                    instantiatedWeaponDamage.name = assetId;
                    SetNetworkManagerAsParent(instantiatedWeaponDamage.transform);
                    WeaponDamageMap.Add(assetId, instantiatedWeaponDamage);
                    // Register prototypes
                    if (!ClientScene.prefabs.ContainsValue(instantiatedWeaponDamage.gameObject))
                    {
                        // The id is the MD5 of the fixed prefix plus the name. With BitConverter's
                        // dashes removed it becomes 32 hex digits, which fits NetworkHash128's 128
                        // bits. The same name always gives the same id on every machine that runs
                        // this setup.
                        byte[] assetHash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(weaponDamagePrototypeAssetId + assetId));
                        ClientScene.RegisterPrefab(instantiatedWeaponDamage.gameObject, NetworkHash128.Parse(System.BitConverter.ToString(assetHash).Replace("-", string.Empty)));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; a null name still throws from
        /// ContainsKey. The other Get methods below behave the same way.
        /// </summary>
        public static CharacterWeaponDamage GetWeaponDamage(string dataName)
        {
            if (!WeaponDamageMap.ContainsKey(dataName))
            {
                return null;
            }
            return WeaponDamageMap[dataName];
        }

        /// <summary>
        /// Registers every character from the inspector list and from Resources. Before each
        /// character, it adds the skills the character lists and the quests on its NPC dialogs, so
        /// those maps hold them even when they are missing from their own lists. Adding the
        /// character itself also registers its weapon damage.
        /// </summary>
        public void SetupCharacterDataMap()
        {
            List<CharacterData> dataList = new List<CharacterData>();
            dataList.AddRange(characterDataList);
            dataList.AddRange(Resources.LoadAll<CharacterData>(string.Empty));
            for (int i = 0; i < dataList.Count; ++i)
            {
                CharacterData data = dataList[i];
                // Adding skills
                if (data.skills != null && data.skills.Length > 0)
                {
                    for (int j = 0; j < data.skills.Length; ++j)
                    {
                        AddSkillDataToMap(data.skills[j]);
                    }
                }
                // Adding quests
                if (data.npcScript != null && data.npcScript.dialogs != null && data.npcScript.dialogs.Count > 0)
                {
                    List<NpcDialog> npcDialogs = data.npcScript.dialogs;
                    for (int j = 0; j < npcDialogs.Count; ++j)
                    {
                        NpcDialog dialog = npcDialogs[j];
                        // Dialogs without a quest are skipped, and a quest whose name is already
                        // mapped keeps its existing entry.
                        if (dialog.quest != null)
                            AddQuestDataToMap(dialog.quest);
                    }
                }
                AddCharacterDataToMap(data);
            }
        }

        /// <summary>
        /// Ignores null and names already mapped; only a new character brings in its weapon damage,
        /// which AddWeaponDamageToMap skips if it is null.
        /// </summary>
        public static void AddCharacterDataToMap(CharacterData characterData)
        {
            if (characterData != null && !CharacterDataMap.ContainsKey(characterData.name))
            {
                CharacterDataMap.Add(characterData.name, characterData);
                AddWeaponDamageToMap(characterData.weaponDamage);
            }
        }

        public static CharacterData GetCharacterData(string dataName)
        {
            if (!CharacterDataMap.ContainsKey(dataName))
            {
                return null;
            }
            return CharacterDataMap[dataName];
        }

        /// <summary>
        /// Uses the same merge of inspector list and Resources assets as the other Setup methods;
        /// each new item also registers its weapon damage.
        /// </summary>
        public void SetupItemDataMap()
        {
            List<ItemData> dataList = new List<ItemData>();
            dataList.AddRange(itemDataList);
            dataList.AddRange(Resources.LoadAll<ItemData>(string.Empty));
            for (int i = 0; i < dataList.Count; ++i)
            {
                ItemData data = dataList[i];
                AddItemDataToMap(data);
            }
        }

        public static void AddItemDataToMap(ItemData itemData)
        {
            if (itemData != null && !ItemDataMap.ContainsKey(itemData.name))
            {
                ItemDataMap.Add(itemData.name, itemData);
                AddWeaponDamageToMap(itemData.weaponDamage);
            }
        }

        public static ItemData GetItemData(string dataName)
        {
            if (!ItemDataMap.ContainsKey(dataName))
            {
                return null;
            }
            return ItemDataMap[dataName];
        }

        public void SetupItemCraftDataMap()
        {
            List<ItemCraftData> dataList = new List<ItemCraftData>();
            dataList.AddRange(itemCraftDataList);
            dataList.AddRange(Resources.LoadAll<ItemCraftData>(string.Empty));
            for (int i = 0; i < dataList.Count; ++i)
            {
                ItemCraftData data = dataList[i];
                AddItemCraftDataToMap(data);
            }
        }

        /// <summary>
        /// Crafting data has no weapon damage reference here, so only the map entry is added.
        /// </summary>
        public static void AddItemCraftDataToMap(ItemCraftData itemCraftData)
        {
            if (itemCraftData != null && !ItemCraftDataMap.ContainsKey(itemCraftData.name))
            {
                ItemCraftDataMap.Add(itemCraftData.name, itemCraftData);
            }
        }

        public static ItemCraftData GetItemCraftData(string dataName)
        {
            if (!ItemCraftDataMap.ContainsKey(dataName))
            {
                return null;
            }
            return ItemCraftDataMap[dataName];
        }

        /// <summary>
        /// Skills already added through SetupCharacterDataMap keep their entries, because the first
        /// name added wins.
        /// </summary>
        public void SetupSkillDataMap()
        {
            List<SkillData> dataList = new List<SkillData>();
            dataList.AddRange(skillDataList);
            dataList.AddRange(Resources.LoadAll<SkillData>(string.Empty));
            for (int i = 0; i < dataList.Count; ++i)
            {
                SkillData data = dataList[i];
                AddSkillDataToMap(data);
            }
        }

        public static void AddSkillDataToMap(SkillData skillData)
        {
            if (skillData != null && !SkillDataMap.ContainsKey(skillData.name))
            {
                SkillDataMap.Add(skillData.name, skillData);
                AddWeaponDamageToMap(skillData.weaponDamage);
            }
        }

        public static SkillData GetSkillData(string dataName)
        {
            if (!SkillDataMap.ContainsKey(dataName))
            {
                return null;
            }
            return SkillDataMap[dataName];
        }

        /// <summary>
        /// Quests already found on NPC dialogs stay as they were mapped; names seen again here are
        /// skipped.
        /// </summary>
        public void SetupQuestDataMap()
        {
            List<QuestData> dataList = new List<QuestData>();
            dataList.AddRange(questDataList);
            dataList.AddRange(Resources.LoadAll<QuestData>(string.Empty));
            for (int i = 0; i < dataList.Count; ++i)
            {
                QuestData data = dataList[i];
                AddQuestDataToMap(data);
            }
        }

        public static void AddQuestDataToMap(QuestData questData)
        {
            if (questData != null && !QuestDataMap.ContainsKey(questData.name))
            {
                QuestDataMap.Add(questData.name, questData);
            }
        }

        public static QuestData GetQuestData(string dataName)
        {
            if (!QuestDataMap.ContainsKey(dataName))
            {
                return null;
            }
            return QuestDataMap[dataName];
        }
    }
}
