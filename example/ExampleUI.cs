/*
 * Builds UI object trees in code. Fill gives a component's empty public fields placeholder
 * children, empty arrays or new instances, and Add makes a named child and fills it. BuildPrefabs
 * makes the shared templates under the inactive container. BuildLobby and BuildInGame, called from
 * the start scene, assemble the lobby and the in-game canvas from those templates, so BuildPrefabs
 * must run first. The canvas, camera and event system are kept across scene loads.
 */
using System;
using System.Reflection;
using Calnerex.ChatSystem;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The lobby and in-game UI of the start scene, and the UI prefabs they instantiate. Labels, fields, buttons and
    /// containers are made by Fill, as the editor's serialized scene would hold them.
    /// </summary>
    public static class ExampleUI
    {
        /// <summary>
        /// Set by BuildPrefabs. The in-game UI and other templates all refer to these same objects,
        /// which sit under the inactive container and serve as templates.
        /// </summary>
        public static UIItem itemPrototype;
        public static UISkill skillPrototype;
        public static UIItemCraft itemCraftPrototype;
        public static UIQuest questPrototype;
        public static UINpcDialogMenu npcMenuPrototype;
        public static UIIAPEntry iapEntryPrototype;
        public static UIChatMessage chatMessagePrototype;
        public static UICharacterSelection listSelectionPrototype;
        public static UICharacterSelection createSelectionPrototype;
        public static UICharacterStatus statusPrototype;

        /// <summary>
        /// Gives every empty UI field (Text, InputField, Button, Image, RawImage, ScrollRect, a Transform or GameObject)
        /// a child object of its own, every empty array field an empty array, and every empty serializable event or class
        /// field a new instance.
        /// </summary>
        public static void Fill(Component component)
        {
            // Unlike ExampleData.Serialized, this does not recurse, and it makes class instances
            // only for types marked Serializable.
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields that already hold a value are skipped, so anything set before Fill, such
                // as a field initializer's value, stays.
                if (field.GetValue(component) != null)
                    continue;
                var type = field.FieldType;
                // Transform and GameObject fields get a child object named after the field; a
                // GameObject field named root stays null.
                if (type == typeof(Transform))
                    field.SetValue(component, ExampleScene.New(field.Name, component.transform).transform);
                else if (type == typeof(GameObject) && field.Name != "root")
                    field.SetValue(component, ExampleScene.New(field.Name, component.transform));
                else if (typeof(Component).IsAssignableFrom(type) && type.Namespace == "UnityEngine.UI" && !type.IsAbstract)
                    field.SetValue(component, ExampleScene.New(field.Name, component.transform).AddComponent(type));
                else if (type.IsArray)
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsClass && type != typeof(string)
                    && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
                    field.SetValue(component, Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Each caller here passes a parent inside an inactive hierarchy, such as the prefab
        /// container or an object not yet activated, so the component's Awake waits until after
        /// Fill and the caller's own settings.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component
        {
            var component = ExampleScene.New(name, parent).AddComponent<T>();
            Fill(component);
            return component;
        }

        public static void BuildPrefabs(Transform prefabs)
        {
            itemPrototype = Add<UIItem>("UIItem", prefabs);
            skillPrototype = Add<UISkill>("UISkill", prefabs);
            // Adding a RectTransform replaces the plain Transform on the item and skill templates.
            itemPrototype.gameObject.AddComponent<RectTransform>();
            skillPrototype.gameObject.AddComponent<RectTransform>();
            itemCraftPrototype = Add<UIItemCraft>("UIItemCraft", prefabs);
            // The craft template gets its own UIItem child to show the result, while its material
            // entries use the shared item template.
            itemCraftPrototype.uiCraftItem = Add<UIItem>("uiCraftItem", itemCraftPrototype.transform);
            itemCraftPrototype.uiMaterialItemsPrototype = itemPrototype;
            // No field holds this template; it is reachable only through the quest template.
            var taskPrototype = Add<UIQuestTask>("UIQuestTask", prefabs);
            taskPrototype.showCurrentProgress = true;
            questPrototype = Add<UIQuest>("UIQuest", prefabs);
            questPrototype.taskPrototype = taskPrototype;
            npcMenuPrototype = Add<UINpcDialogMenu>("UINpcDialogMenu", prefabs);
            iapEntryPrototype = Add<UIIAPEntry>("UIIAPEntry", prefabs);
            iapEntryPrototype.uiItemPrototype = itemPrototype;
            chatMessagePrototype = Add<UIChatMessage>("UIChatMessage", prefabs);
            // The two selection templates differ only in type: one lists existing characters, the
            // other is for creating one.
            listSelectionPrototype = Add<UICharacterSelection>("UICharacterSelectionList", prefabs);
            listSelectionPrototype.type = UICharacterSelection.Type.LIST_SCENE;
            createSelectionPrototype = Add<UICharacterSelection>("UICharacterSelectionCreate", prefabs);
            createSelectionPrototype.type = UICharacterSelection.Type.CREATE_SCENE;
            statusPrototype = Add<UICharacterStatus>("UICharacterStatus", prefabs);
        }

        public static UILobbyController BuildLobby()
        {
            // Made inactive so that the address and the scene panels are set before the
            // controller's Awake, which runs at the activation below.
            var lobby = ExampleScene.Inactive<UILobbyController>("UILobbyController");
            lobby.networkAddress = "localhost";
            lobby.lobbyStartScene = Add<UILobbyStartScene>("StartScene", lobby.transform);
            lobby.lobbyStartScene.inputNetworkAddress.text = "localhost";
            lobby.characterListScene = Add<UICharacterListScene>("CharacterListScene", lobby.transform);
            lobby.characterListScene.characterSelectionPrefab = listSelectionPrototype;
            lobby.characterCreateScene = Add<UICharacterCreateScene>("CharacterCreateScene", lobby.transform);
            lobby.characterCreateScene.characterSelectionPrefab = createSelectionPrototype;
            lobby.gameObject.SetActive(true);
            return lobby;
        }

        public static UIInGameController BuildInGame()
        {
            var sceneController = ExampleScene.Inactive<UIGameSceneController>("UIGameSceneController");
            sceneController.blackFade = Add<UIBlackFade>("BlackFade", sceneController.transform);
            sceneController.messageDialog = Add<UIMessageDialog>("MessageDialog", sceneController.transform);
            // The message dialog starts hidden, while the fade and the controller itself are
            // active.
            sceneController.messageDialog.gameObject.SetActive(false);
            sceneController.gameObject.SetActive(true);

            var characterController = ExampleScene.Inactive<UIInGameCharacterController>("UIInGameCharacterController");
            characterController.gameObject.SetActive(true);
            // Kept across loads: made once, not again when leaving the game loads this scene anew.
            if (Camera.main == null)
            {
                UnityEngine.Object.DontDestroyOnLoad(ExampleScene.New("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().gameObject);
                var camera = ExampleScene.New("MainCamera").AddComponent<Camera>();
                // Camera.main looks for this tag, so without it the null check above would fail on
                // every load and make another camera and event system.
                camera.tag = "MainCamera";
                camera.gameObject.AddComponent<UnityStandardAssets.Cameras.FreeLookCam>();
                UnityEngine.Object.DontDestroyOnLoad(camera.gameObject);
            }

            // The canvas stays inactive until every window below is built and the listed ones are
            // hidden.
            var canvas = ExampleScene.Inactive<Canvas>("InGameCanvas");
            var ui = Add<UIInGameController>("UIInGameController", canvas.transform);
            ui.rootCanvas = canvas;
            ui.uiItemPrototype = itemPrototype;
            ui.uiSkillPrototype = skillPrototype;
            ui.uiItemCraftPrototype = itemCraftPrototype;
            ui.opponentCharacterStatusPrototype = statusPrototype;
            ui.showOpponentCharacterStatus = true;
            ui.showOpponentCharacterStatusDuration = 5f;
            ui.showOpponentCharacterStatusAmount = 2;
            var t = ui.transform;
            ui.status = Add<UICharacterStatus>("Status", t);
            ui.statusHpMp = Add<UICharacterStatus>("StatusHpMp", t);
            ui.skills = Add<UICharacterSkills>("Skills", t);
            ui.skills.uiSkillPrototype = skillPrototype;
            ui.inventory = Add<UICharacterInventory>("Inventory", t);
            ui.inventory.uiItemPrototype = itemPrototype;
            ui.equipment = Add<UICharacterEquipment>("Equipment", t);
            ui.equipment.uiItemPrototype = itemPrototype;
            // The first enum value is skipped: N values give N - 1 slots, and value i fills slot i
            // - 1. For example, values A, B and C give slots for B and C at indices 0 and 1.
            var positions = (ItemData.EquipablePosition[])Enum.GetValues(typeof(ItemData.EquipablePosition));
            ui.equipment.equipSlots = new UIEquipmentSlot[positions.Length - 1];
            for (int i = 1; i < positions.Length; ++i)
            {
                var slot = Add<UIEquipmentSlot>(positions[i].ToString(), ui.equipment.transform);
                slot.equipPosition = positions[i];
                slot.characterEquipment = ui.equipment;
                ui.equipment.equipSlots[i - 1] = slot;
            }
            ui.crafts = Add<UICharacterCrafts>("Crafts", t);
            ui.crafts.uiCraftablePrototype = itemCraftPrototype;
            ui.crafts.uiCraftingPrototype = itemCraftPrototype;
            ui.quests = Add<UICharacterQuests>("Quests", t);
            ui.quests.uiQuestPrototype = questPrototype;
            // The quest window's information panel is its own clone of the quest template, placed
            // inside the window.
            ui.quests.uiQuestInformation = Instantiate(questPrototype, ui.quests.transform);
            ui.shop = Add<UIIAP>("Shop", t);
            ui.shop.entryPrototype = iapEntryPrototype;
            ui.exit = Add<UIInGameExit>("Exit", t);
            ui.hotkeys = Add<UIHotKeysController>("HotKeys", t);
            ui.hotkeys.uiItemPrototype = itemPrototype;
            ui.hotkeys.uiSkillPrototype = skillPrototype;
            ui.hotkeys.hotKeyControllerId = "main";
            // Keys 1 to 4 map to slots with the ids main_1 to main_4 under the controller id main.
            var keys = new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4 };
            ui.hotkeys.hotkeys = new UIHotKeySlot[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                var slot = Add<UIHotKeySlot>("HotKey" + (i + 1), ui.hotkeys.transform);
                slot.key = keys[i];
                slot.keyId = "main_" + (i + 1);
                slot.hotkeysController = ui.hotkeys;
                ui.hotkeys.hotkeys[i] = slot;
            }
            // Tooltips and dialogs are separate clones, so each can show a different entry at the
            // same time.
            ui.itemInfoToolTip = Instantiate(itemPrototype, t);
            ui.skillInfoToolTip = Instantiate(skillPrototype, t);
            ui.itemCraftInfoToolTip = Instantiate(itemCraftPrototype, t);
            ui.itemInfoDialog = Instantiate(itemPrototype, t);
            ui.skillInfoDialog = Instantiate(skillPrototype, t);
            ui.itemCraftInfoDialog = Instantiate(itemCraftPrototype, t);
            ui.npcDialog = Add<UINpcDialogController>("NpcDialog", t);
            ui.npcDialog.talkDialogLayout = Add<UINpcMessageDialogLayout>("Talk", ui.npcDialog.transform);
            ui.npcDialog.talkDialogLayout.uiMenuPrototype = npcMenuPrototype;
            ui.npcDialog.shopDialogLayout = Add<UINpcShopDialogLayout>("Shop", ui.npcDialog.transform);
            ui.npcDialog.shopDialogLayout.uiSellItemPrototype = itemPrototype;
            ui.npcDialog.questDialogLayout = Add<UINpcQuestDialogLayout>("Quest", ui.npcDialog.transform);
            ui.npcDialog.questDialogLayout.uiQuestInformation = Instantiate(questPrototype, ui.npcDialog.questDialogLayout.transform);
            ui.itemAmount = Add<UIItemAmount>("ItemAmount", t);
            ui.chatController = Add<UIChatController>("Chat", t);
            ui.chatController.uiChatMessagePrototype = chatMessagePrototype;
            ui.chatController.enterKeys = new[] { KeyCode.Return, KeyCode.KeypadEnter };
            ui.playerContextMenu = Add<UIPlayerContextMenu>("PlayerContextMenu", t);
            ui.tradeRequest = Add<UITradeRequest>("TradeRequest", t);
            ui.trade = Add<UITrade>("Trade", t);
            ui.trade.uiTradeItemPrototype = itemPrototype;
            ui.duelRequest = Add<UIDuelRequest>("DuelRequest", t);
            ui.duel = Add<UIDuel>("Duel", t);
            // The listed windows start hidden. The HP/MP status, the hotkeys and the chat are not
            // in the list, so they show as soon as the canvas activates.
            foreach (var window in new UIBase[] { ui.status, ui.skills, ui.inventory, ui.equipment, ui.crafts, ui.quests, ui.shop, ui.exit,
                ui.itemInfoToolTip, ui.skillInfoToolTip, ui.itemCraftInfoToolTip, ui.itemInfoDialog, ui.skillInfoDialog, ui.itemCraftInfoDialog,
                ui.npcDialog, ui.itemAmount, ui.playerContextMenu, ui.tradeRequest, ui.trade, ui.duelRequest, ui.duel })
                window.gameObject.SetActive(false);
            // Kept across scene loads, so the canvas survives the move from the start scene to the
            // map.
            UnityEngine.Object.DontDestroyOnLoad(canvas.gameObject);
            canvas.gameObject.SetActive(true);
            return ui;
        }

        /// <summary>
        /// Clones with no parent, then reparents with false, so the clone keeps the template's
        /// local position, rotation and scale under its new parent.
        /// </summary>
        static T Instantiate<T>(T prototype, Transform parent) where T : Component
        {
            var clone = UnityEngine.Object.Instantiate(prototype);
            clone.transform.SetParent(parent, false);
            return clone;
        }
    }
}
