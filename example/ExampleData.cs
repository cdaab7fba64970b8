/*
 * Builds the demo's game data in memory and hooks it to scene objects. The first Register call
 * runs Create, which makes each item, skill, character, quest, NPC script and craft recipe as a
 * ScriptableObject and links them to each other. Create then passes each one through Serialized,
 * which fills unset arrays, lists and plain objects the way an asset load would leave them, and
 * sets Config last. Each later Register call reuses those same data objects but attaches new
 * actors and drop models under the given container, clears the config's static lookup maps and
 * resets its prototypes. SetupIAP reads sword, so Register must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Ixvavo.MultiplayerRPG;
using Ixvavo.UnityIAP;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The demo game data, as the project's asset files would hold them: two player classes, a monster and a merchant,
    /// the items, skills, buff, quest, craft recipe and purchase product the jobs use.
    /// </summary>
    public static class ExampleData
    {
        /// <summary>
        /// Stays null until Create finishes; Register checks it to decide whether the data still
        /// has to be made.
        /// </summary>
        public static GameNetworkManagerConfig Config { get; private set; }
        /// <summary>
        /// Set by Create and read by other classes, such as the map's goblin spawn area and
        /// merchant NPC; all of them stay null until Register first runs.
        /// </summary>
        public static CharacterData warrior, mage, goblin, merchant;
        public static ItemData potion, sword, armor, goblinEar, goblinCharm;
        public static SkillData powerStrike, ironSkin;
        public static QuestData goblinHunt;
        public static ItemCraftData charmRecipe;
        public static NpcScript merchantScript;

        /// <summary>
        /// Makes an unsaved in-memory instance and names it. Register builds its actor and model
        /// object names from this name, and the map's NPC finds the merchant data by it.
        /// </summary>
        static T Asset<T>(string name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Packs the given level-one bases with values every character here shares: move speed 5,
        /// attack execute 0.2 of a 0.5 total duration, growth 10 for HP, 5 for mana and 1 for
        /// strength, agility, intelligence and damage.
        /// </summary>
        static Status Stats(int str, int agi, int intelligence, int hp, int mana, int minDamage, int maxDamage, float armor)
        {
            return new Status
            {
                baseStr = str, baseAgi = agi, baseInt = intelligence, baseHp = hp, baseMana = mana,
                baseMinDamage = minDamage, baseMaxDamage = maxDamage, baseArmor = armor, baseMoveSpd = 5f,
                baseAttackExecuteDuration = 0.2f, baseTotalAttackDuration = 0.5f,
                growthStr = 1f, growthAgi = 1f, growthInt = 1f, growthHp = 10f, growthMana = 5f,
                growthMinDamage = 1f, growthMaxDamage = 1f,
            };
        }

        /// <summary>Makes the data once a process, and the actors (world objects) under the prefab container each build.</summary>
        public static void Register(Transform prefabs)
        {
            // Only the first call builds the data, so every later world build reuses the same data
            // objects and only gets fresh scene objects below.
            if (Config == null)
                Create();
            // Each call makes new actor objects under the container; when called from
            // ExampleScene.Build that container is inactive, so the actors stay dormant and act as
            // templates.
            foreach (var data in new[] { warrior, mage, goblin, merchant })
            {
                var actor = ExampleScene.New(data.name + "Actor", prefabs).AddComponent<CharacterActor>();
                // The actor gets a bare Animator, and weapon damage spawns from the actor's own
                // transform because no separate spawn point object is made.
                actor.animator = actor.gameObject.AddComponent<Animator>();
                actor.weaponDamageSpawnTransform = actor.transform;
                data.actor = actor;
            }
            // Every item in the config gets an empty model object for when it lies dropped in the
            // world, including items that are only materials or rewards.
            foreach (var item in Config.itemDataList)
                item.dropModel = ExampleScene.New(item.name + "Model", prefabs);
            // These maps are static, so they outlive a build; clearing them keeps entries that
            // point at an earlier build's objects out of the lookups.
            GameNetworkManagerConfig.WeaponDamageMap.Clear();
            GameNetworkManagerConfig.CharacterDataMap.Clear();
            GameNetworkManagerConfig.ItemDataMap.Clear();
            GameNetworkManagerConfig.ItemCraftDataMap.Clear();
            GameNetworkManagerConfig.SkillDataMap.Clear();
            GameNetworkManagerConfig.QuestDataMap.Clear();
            // ExampleScene's start scene makes a new player prototype only when this one is null,
            // so nulling it here is what makes each build create its own.
            Config.playerCharacterHandlerPrototype = null;
            Config.npcHandlerPrototype = null;
            Config.monsterHandlerPrototype = null;
            // A click must hit a drop: its prototype carries a trigger collider (the game's default one has none).
            Config.itemDropPrototype = ExampleScene.New("ItemDrop", prefabs).AddComponent<CharacterItemDrop>();
            Config.itemDropPrototype.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            // No default weapon damage is given, which matches the empty weaponDamageList in
            // Create.
            Config.defaultWeaponDamage = null;
        }

        static void Create()
        {
            potion = Asset<ItemData>("HealthPotion");
            potion.title = "Health Potion";
            potion.type = ItemData.ItemType.Consumable;
            potion.maxAmount = 10;
            potion.sellPrice = 5;
            // One self buff that regenerates 20 HP over a 1-second duration at an apply rate of 1.
            potion.potionBuffs = new[] { new SkillBuff { applyType = SkillBuff.BuffApplyType.Self, regenHp = 20, buffDuration = 1f, applyRate = 1f } };
            sword = Asset<ItemData>("Sword");
            sword.title = "Sword";
            sword.type = ItemData.ItemType.Equipment;
            sword.maxAmount = 1;
            sword.sellPrice = 20;
            sword.equipPosition = ItemData.EquipPosition.OneHandWeapon;
            sword.equipDamageType = ItemData.EquipDamageType.Physical;
            sword.status = new Status { baseMinDamage = 5, baseMaxDamage = 8 };
            armor = Asset<ItemData>("LeatherArmor");
            armor.title = "Leather Armor";
            armor.type = ItemData.ItemType.Equipment;
            armor.maxAmount = 1;
            armor.sellPrice = 15;
            armor.equipPosition = ItemData.EquipPosition.Body;
            armor.status = new Status { baseArmor = 3f, baseHp = 20 };
            // A character must reach level 3 before it can equip this armor.
            armor.statusRequire = new StatusRequirement { level = 3 };
            goblinEar = Asset<ItemData>("GoblinEar");
            goblinEar.title = "Goblin Ear";
            goblinEar.type = ItemData.ItemType.General;
            goblinEar.maxAmount = 20;
            goblinEar.sellPrice = 2;
            goblinCharm = Asset<ItemData>("GoblinCharm");
            goblinCharm.title = "Goblin Charm";
            goblinCharm.type = ItemData.ItemType.General;
            goblinCharm.maxAmount = 5;
            goblinCharm.sellPrice = 30;

            powerStrike = Asset<SkillData>("PowerStrike");
            powerStrike.title = "Power Strike";
            powerStrike.isAttack = true;
            powerStrike.actionExecuteDuration = 0.1f;
            powerStrike.totalActionDuration = 0.3f;
            // One level only: 20 to 25 damage for 10 mana, with a 5-second cooldown.
            powerStrike.levels = new[] { new SkillLevel { minDamage = 20, maxDamage = 25, usageMana = 10, coolDown = 5f } };
            ironSkin = Asset<SkillData>("IronSkin");
            ironSkin.title = "Iron Skin";
            ironSkin.actionExecuteDuration = 0.1f;
            ironSkin.totalActionDuration = 0.3f;
            // A self buff of +5 strength and +10 armor for 3 seconds. Its 1-second cooldown is
            // shorter than the buff, so it can be cast again while the buff is still running.
            ironSkin.levels = new[] { new SkillLevel { usageMana = 5, coolDown = 1f, buffs = new[] { new SkillBuff { applyType = SkillBuff.BuffApplyType.Self, addStr = 5, addArmor = 10, buffDuration = 3f, applyRate = 1f } } } };

            // This has to come after powerStrike is made, because the sword was created before the
            // skill existed; it links Power Strike to the sword at level 1.
            sword.skills = new[] { new ItemSkill { skill = powerStrike, level = 1 } };

            goblin = Asset<CharacterData>("Goblin");
            goblin.characterName = "Goblin";
            goblin.status = Stats(3, 3, 1, 40, 0, 3, 5, 1f);
            goblin.teamId = 1;
            goblin.characteristic = CharacterData.Characteristic.Aggressive;
            goblin.attackActionIds = new[] { 0 };
            // A drop rate of 1 with amount 1 gives one Goblin Ear per listed drop; the recipe
            // below needs three of them.
            goblin.itemDrops = new[] { new ItemDrop { item = goblinEar, amount = 1, dropRate = 1f } };
            // Equal minimum and maximum make each kill reward a fixed 60 experience and 10 money.
            goblin.rewardExpMin = goblin.rewardExpMax = 60;
            goblin.rewardMoneyMin = goblin.rewardMoneyMax = 10;
            goblin.respawnDelay = 5f;
            goblin.seeDistance = 8f;

            goblinHunt = Asset<QuestData>("GoblinHunt");
            goblinHunt.title = "Goblin Hunt";
            goblinHunt.description = "Kill two goblins.";
            // targetMonster holds the goblin object itself, so the goblin must be built before the
            // quest; killing two goblins completes the task.
            goblinHunt.tasks = new[] { new QuestTask { type = QuestTask.TaskType.KillMonster, targetMonster = goblin, targetProgress = 2 } };
            goblinHunt.rewardExp = 50;
            goblinHunt.rewardMoney = 100;
            goblinHunt.rewardItems = new[] { new ItemAmount { item = potion, amount = 2 } };

            merchantScript = Asset<NpcScript>("MerchantScript");
            // Menus and quest outcomes refer to other dialogs by their index in this list, so
            // reordering the list breaks those links. Index 0 greets, 1 offers the quest, 2 is the
            // shop, 3 answers while the quest is open and 4 thanks the player on clearing it;
            // declining goes back to 0.
            merchantScript.dialogs = new List<NpcDialog>
            {
                new NpcDialog { type = NpcDialog.DialogType.Talk, title = "Merchant", message = "Welcome, traveller.", menus = new[]
                {
                    new NpcDialogMenu { message = "Any work?", showingDialogIndex = 1 },
                    new NpcDialogMenu { message = "Show me your wares", showingDialogIndex = 2 },
                    new NpcDialogMenu { message = "Bye", isCloseDialog = true },
                } },
                new NpcDialog { type = NpcDialog.DialogType.Quest, title = "Goblin Hunt", message = "Goblins roam the field.", quest = goblinHunt,
                    acceptQuestDialogIndex = 3, declineQuestDialogIndex = 0, questInProgressDialogIndex = 3, questClearDialogIndex = 4, questClearedDialogIndex = 4 },
                new NpcDialog { type = NpcDialog.DialogType.Shop, title = "Wares", message = "Take a look.", sellItems = new[]
                {
                    new NpcShop { item = potion, price = 10 },
                    new NpcShop { item = sword, price = 50 },
                } },
                new NpcDialog { type = NpcDialog.DialogType.Talk, title = "Merchant", message = "Come back when it is done.", menus = new[] { new NpcDialogMenu { message = "Bye", isCloseDialog = true } } },
                new NpcDialog { type = NpcDialog.DialogType.Talk, title = "Merchant", message = "Thank you!", menus = new[] { new NpcDialogMenu { message = "Bye", isCloseDialog = true } } },
            };
            merchant = Asset<CharacterData>("Merchant");
            merchant.characterName = "Merchant";
            // With characteristic NoneAttack and a minimum and maximum damage of 1, the merchant
            // serves only as the holder of the NPC script.
            merchant.status = Stats(5, 5, 5, 100, 0, 1, 1, 0f);
            merchant.npcScript = merchantScript;
            merchant.characteristic = CharacterData.Characteristic.NoneAttack;

            warrior = Asset<CharacterData>("Warrior");
            warrior.className = "Warrior";
            warrior.characterType = CharacterData.CharacterType.STR;
            warrior.canPlayerCreate = true;
            // The only class with Power Strike among its own skills, and the only one with two
            // attack action ids, 0 and 1.
            warrior.status = Stats(10, 5, 3, 100, 30, 8, 10, 2f);
            warrior.attackActionIds = new[] { 0, 1 };
            warrior.skills = new[] { powerStrike, ironSkin };
            mage = Asset<CharacterData>("Mage");
            mage.className = "Mage";
            mage.characterType = CharacterData.CharacterType.INT;
            mage.canPlayerCreate = true;
            mage.status = Stats(3, 5, 10, 70, 80, 4, 6, 1f);
            mage.attackActionIds = new[] { 0 };
            mage.skills = new[] { ironSkin };

            charmRecipe = Asset<ItemCraftData>("GoblinCharmRecipe");
            charmRecipe.craftItem = goblinCharm;
            charmRecipe.amount = 1;
            // Three Goblin Ears (so at least three goblin kills) plus one potion make one Goblin
            // Charm in 5 seconds.
            charmRecipe.materialItems = new[] { new ItemAmount { item = goblinEar, amount = 3 }, new ItemAmount { item = potion, amount = 1 } };
            charmRecipe.craftDuration = 5f;

            // Runs after every link above is set, so nested objects such as quest tasks, dialogs
            // and their menus get their unset arrays filled too; an asset left out of this list
            // keeps its nulls.
            foreach (var asset in new ScriptableObject[] { potion, sword, armor, goblinEar, goblinCharm, powerStrike, ironSkin, goblin, goblinHunt, merchantScript, merchant, warrior, mage, charmRecipe })
                Serialized(asset);
            // Set last, so Register sees a non-null Config only after every asset is complete. The
            // exp list has five entries and weaponDamageList is empty.
            Config = new GameNetworkManagerConfig
            {
                weaponDamageList = new CharacterWeaponDamage[0],
                characterDataList = new[] { warrior, mage, goblin, merchant },
                itemDataList = new[] { potion, sword, armor, goblinEar, goblinCharm },
                itemCraftDataList = new[] { charmRecipe },
                skillDataList = new[] { powerStrike, ironSkin },
                questDataList = new[] { goblinHunt },
                expList = new[] { 100, 200, 400, 800, 1600 },
            };
        }

        /// <summary>Empty arrays and lists, and new serializable objects, where the data left them unset, as Unity loads assets.</summary>
        static object Serialized(object value)
        {
            // Walks only public instance fields, and sets each one again even when it is already
            // filled.
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                var current = field.GetValue(value);
                // A null array becomes an empty one, a null generic list a new empty list, and a
                // null plain class with a public parameterless constructor a new instance; null
                // strings and Unity objects stay null.
                if (current == null && type.IsArray)
                    current = Array.CreateInstance(type.GetElementType(), 0);
                else if (current == null && typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
                    current = Activator.CreateInstance(type);
                else if (current == null && type.IsClass && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    current = Activator.CreateInstance(type);
                // Arrays and lists are walked element by element, and only plain nested objects
                // recurse. For example, each NpcDialog in merchantScript.dialogs is filled, and
                // within it each NpcDialogMenu in menus. Recursion stops at Unity objects, so
                // links between assets are not followed.
                if (current is IList list && !(current is string))
                {
                    for (int i = 0; i < list.Count; ++i)
                        if (list[i] != null && !(list[i] is UnityEngine.Object) && !(list[i] is string) && !list[i].GetType().IsPrimitive && !list[i].GetType().IsEnum)
                            list[i] = Serialized(list[i]);
                }
                else if (current != null && !(current is UnityEngine.Object) && !(current is string) && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
                    current = Serialized(current);
                // A struct field comes back from GetValue as a boxed copy, so filling it only
                // takes effect because the result is written back here.
                field.SetValue(value, current);
            }
            // For a struct this is the filled boxed copy, which the caller must store.
            return value;
        }

        /// <summary>
        /// Offers one product of 500 money plus one sword; it reads the sword field, so Register
        /// must have run first or the item is null.
        /// </summary>
        public static void SetupIAP(GameIAPManager iapManager)
        {
            var product = new GameIAPProduct { id = "starter_pack", title = "Starter Pack", money = 500, items = new[] { new ItemAmount { item = sword, amount = 1 } } };
            iapManager.products = new[] { product };
        }
    }
}
