/*
 * Inventory and equipment tests drive the player through keys and UI clicks, while the server side
 * supplies items. DropNear spawns a drop the way a slain monster does. PickKey presses the pick
 * button, then waits out the pick cool-down so the next press can pick again; Give is the two
 * together. Entry finds the nth inventory-window entry of an item, and Stacks lists its stack
 * amounts in inventory order. The tests cover stacking, potion hotkeys, equipping and two-handed
 * weapons, merging and swapping slots, dropped equipment and refused picks or equips. The last
 * test saves into a fresh folder and checks that items, equipment and hotkeys return after a
 * restart.
 */
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class ItemTests
    {
        static UIInGameController UI { get { return UIInGameController.Singleton; } }

        /// <summary>The server drops an item as a slain monster does, at the given distance east of the player.</summary>
        static void DropNear(PlayerCharacterHandler me, ItemData item, int amount, float distance = 0f)
        {
            // The item goes distance units east along +x of the player; the default 0 puts it at
            // the player's feet.
            me.SpawnDropItem(new CharacterItem(item.name), amount, me.transform.position + new Vector3(distance, 0f, 0f));
            // Two frames let the spawned drop appear before anyone picks it.
            TestWorld.Run(2);
        }

        /// <summary>The pick key held for the given frames, then the pick cool-down waited out.</summary>
        static void PickKey(int frames = 1)
        {
            Input.SetButton("PickItem", true);
            TestWorld.Run(frames);
            Input.SetButton("PickItem", false);
            // The extra 0.1 s keeps the next pick from landing inside the cool-down.
            TestWorld.Seconds(GlobalNetworkManager.Config.itemPickCoolDown + 0.1f);
        }

        static void Give(PlayerCharacterHandler me, ItemData item, int amount)
        {
            DropNear(me, item, amount);
            PickKey();
        }

        static UIItem Entry(ItemData item, int nth = 0)
        {
            // The order follows the inventory window. ElementAt throws when there are fewer than
            // nth + 1 entries, and the window has to be open.
            return UI.inventory.Items.Where(i => i.characterItem.DataName == item.name).ElementAt(nth);
        }

        static int[] Stacks(PlayerCharacterHandler me, ItemData item)
        {
            return me.Inventory.Items.Where(i => i.DataName == item.name).Select(i => i.Amount).ToArray();
        }

        static void SetPotionOnFirstHotKey()
        {
            // The potion entry is selected, then the first hotkey slot is clicked to take it.
            Entry(ExampleData.potion).OnClick();
            UI.hotkeys.hotkeys[0].OnClick();
            TestWorld.Run(3);
        }

        [Fact]
        public void PickedUpItemsStackInTheInventoryWindow()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            TestWorld.PressKey(UI.showInventoryKey);
            DropNear(me, ExampleData.potion, 12);
            PickKey();
            // Twelve potions, with 10 to a stack, split into 10 and 2, and the drop is used up.
            Assert.Equal(new[] { 10, 2 }, Stacks(me, ExampleData.potion));
            Assert.Empty(Object.FindObjectsOfType<CharacterItemDrop>());
            Give(me, ExampleData.potion, 5);
            // Five more fill the partial stack first: 2 + 5 = 7, and the full stack is left as it
            // is.
            Assert.Equal(new[] { 10, 7 }, Stacks(me, ExampleData.potion));
            // The labels show the amount against the stack maximum.
            Assert.Equal(new[] { "10/10", "7/10" }, UI.inventory.Items.Select(i => i.labelAmount.text));
            // The info dialog of a selected stack, emptied, keeps nothing of its description.
            UI.inventory.Items[0].OnClick();
            TestWorld.Run(1);
            Assert.Contains(ExampleData.potion.title, UI.itemInfoDialog.labelFullDescription.text);
            // Setting the empty item on the open dialog must clear its description.
            UI.itemInfoDialog.characterItem = CharacterItem.Empty;
            TestWorld.Run(1);
            Assert.Equal("", UI.itemInfoDialog.labelFullDescription.text);
            // Clearing the selection keeps the next click from acting on the potion.
            UI.DestroySelectedIcon();

            // In the example's mode, a click on a drop a little way off: the player walks to it and picks it up.
            me.GetComponent<PlayerMixInputController>().controllerMode = TestWorld.ExampleControllerMode;
            DropNear(me, ExampleData.sword, 1, 3f);
            var drop = Object.FindObjectOfType<CharacterItemDrop>();
            // The drop's x and z become the mouse's x and y, as in CombatTests.Click.
            Input.mousePosition = new Vector3(drop.transform.position.x, drop.transform.position.z, 0f);
            Input.SetMouseButton(0, true);
            TestWorld.Run(1);
            Input.SetMouseButton(0, false);
            TestWorld.Until(() => me.Inventory.CountItemByDataName(ExampleData.sword.name) == 1, 200);
            // Unity's overloaded == reports the picked-up drop as null once it has been destroyed.
            Assert.True(drop == null);
        }

        [Fact]
        public void APotionOnAHotKeyIsUsedByItsKey()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Give(me, ExampleData.potion, 2);
            TestWorld.PressKey(UI.showInventoryKey);
            SetPotionOnFirstHotKey();
            // The hotkey stores the potion's data name, not a stack.
            Assert.Equal(ExampleData.potion.name, me.HotKeys.GetHotKey(UI.hotkeys.hotkeys[0].keyId).ActivatePotionItemDataName);
            // Assigning the hotkey drops the selection.
            Assert.Null(UI.SelectedItem);
            // At 50 hp, one of the two potions is used, leaving a single stack of 1. Its buff,
            // with the item applier type, must restore at least 20 hp within 1.2 s.
            me.Status.CurrentHp = 50;
            TestWorld.PressKey(UI.hotkeys.hotkeys[0].key);
            Assert.Equal(new[] { 1 }, Stacks(me, ExampleData.potion));
            Assert.Contains(me.Status.Buffs, b => b.dataName == ExampleData.potion.name && b.applierType == CharacterBuff.APPLIER_TYPE_ITEM);
            TestWorld.Seconds(1.2f);
            Assert.True(me.Status.CurrentHp >= 70f);
        }

        [Fact]
        public void EquipAndUnequipChangeTheStatus()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Give(me, ExampleData.sword, 1);
            TestWorld.PressKey(UI.showInventoryKey);
            TestWorld.PressKey(UI.showEquipmentKey);
            // The damage without a weapon is the baseline for both halves of the test.
            var damage = me.Status.StatusCalculation.MinDamage;
            var hand = UI.equipment.Slots[ItemData.EquipablePosition.Hand1];
            Entry(ExampleData.sword).OnClick();
            hand.OnClick();
            TestWorld.Run(3);
            Assert.Equal(ExampleData.sword.name, me.Equipment.MainWeapon.DataName);
            Assert.Empty(me.Inventory.Items);
            // The sword adds 5 to the minimum damage, and its skill is available only while it is
            // held.
            Assert.Equal(damage + 5, me.Status.StatusCalculation.MinDamage);
            Assert.Equal(ExampleData.sword.name, hand.equipItem.characterItem.DataName);
            CharacterSkill skill;
            Assert.True(me.Skills.IsSkillAvailable(ExampleData.powerStrike.name, out skill));

            // The equipped slot is selected, then the click on the inventory window takes the
            // sword back.
            hand.OnClick();
            UI.inventory.OnClick();
            TestWorld.Run(3);
            Assert.Empty(me.Equipment.Equipments);
            Assert.Equal(new[] { 1 }, Stacks(me, ExampleData.sword));
            Assert.Equal(damage, me.Status.StatusCalculation.MinDamage);
            Assert.True(hand.equipItem == null);
            Assert.False(me.Skills.IsSkillAvailable(ExampleData.powerStrike.name, out skill));
        }

        /// <summary>An item in the inventory, then its entry and the equipment slot clicked.</summary>
        static void Equip(PlayerCharacterHandler me, ItemData item, ItemData.EquipablePosition position)
        {
            // The item goes into the inventory directly, with no drop or pick; two frames let the
            // window show the entry before it is clicked.
            me.Inventory.AddItemByDataName(item.name, 1);
            TestWorld.Run(2);
            Entry(item).OnClick();
            UI.equipment.Slots[position].OnClick();
            TestWorld.Run(3);
        }

        /// <summary>An equipment item of this world's game data only (the demo data has no shield nor two-handed weapon).</summary>
        static ItemData HandItem(string name, ItemData.EquipPosition position)
        {
            // Every call creates a fresh asset and registers it under its name, replacing any
            // entry of that name in ItemDataMap.
            var item = ScriptableObject.CreateInstance<ItemData>();
            item.name = name;
            item.type = ItemData.ItemType.Equipment;
            // One to a stack, so each piece of equipment takes a slot of its own.
            item.maxAmount = 1;
            item.equipPosition = position;
            GameNetworkManagerConfig.ItemDataMap[name] = item;
            return item;
        }

        [Fact]
        public void ATwoHandedWeaponReplacesWhatBothHandsHold()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var shield = HandItem("Shield", ItemData.EquipPosition.Shield);
            var axe = HandItem("GreatAxe", ItemData.EquipPosition.TwoHandWeapon);
            TestWorld.PressKey(UI.showInventoryKey);
            Equip(me, ExampleData.sword, ItemData.EquipablePosition.Hand1);
            Equip(me, shield, ItemData.EquipablePosition.Hand2);
            Assert.Equal(2, me.Equipment.Equipments.Count);
            // The two-handed axe clears both hands. The sword and then the shield go back to the
            // inventory, in that order.
            Equip(me, axe, ItemData.EquipablePosition.Hand1);
            Assert.Equal(axe.name, Assert.Single(me.Equipment.Equipments).DataName);
            Assert.Equal(new[] { ExampleData.sword.name, shield.name }, me.Inventory.Items.Select(i => i.DataName));
        }

        [Fact]
        public void ClickingOneSlotThenAnotherMergesOrSwapsThem()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Give(me, ExampleData.potion, 13);
            Give(me, ExampleData.sword, 1);
            TestWorld.PressKey(UI.showInventoryKey);
            SetPotionOnFirstHotKey();
            TestWorld.PressKey(UI.hotkeys.hotkeys[0].key);
            // The 13 potions stood as 10 and 3. The hotkey took one from the first stack, leaving
            // 9 and 3.
            Assert.Equal(new[] { 9, 3 }, Stacks(me, ExampleData.potion));

            // Clicking the second stack and then the first merges them: 9 + 3 = 12 becomes 10 and
            // 2.
            Entry(ExampleData.potion, 1).OnClick();
            Entry(ExampleData.potion, 0).OnClick();
            TestWorld.Run(3);
            Assert.Equal(new[] { 10, 2 }, Stacks(me, ExampleData.potion));

            // The order was [Potion 10, Potion 2, Sword]. Swapping the sword with index 0 gives
            // [Sword, Potion 2, Potion 10], hence the stacks 2 and 10.
            Entry(ExampleData.sword).OnClick();
            UI.inventory.Items[0].OnClick();
            TestWorld.Run(3);
            Assert.Equal(new[] { "Sword", "HealthPotion", "HealthPotion" }, me.Inventory.Items.Select(i => i.DataName));
            Assert.Equal(new[] { 2, 10 }, Stacks(me, ExampleData.potion));
        }

        [Fact]
        public void DroppedEquipmentLiesOnTheGroundUntilPickedUp()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Give(me, ExampleData.sword, 1);
            TestWorld.PressKey(UI.showInventoryKey);
            Entry(ExampleData.sword).OnClick();
            UI.equipment.Slots[ItemData.EquipablePosition.Hand1].OnClick();
            TestWorld.Run(3);

            // The server drops the main weapon from its slot at the player's position.
            me.Equipment.DropItem(ItemData.EquipablePosition.Hand1, me.transform.position);
            TestWorld.Run(3);
            Assert.Empty(me.Equipment.Equipments);
            var drop = Assert.Single(Object.FindObjectsOfType<CharacterItemDrop>());
            Assert.Equal(ExampleData.sword.name, drop.DataName);
            // A drop of equipment also gets its model.
            Assert.NotNull(drop.dropModel);
            PickKey();
            Assert.Equal(new[] { 1 }, Stacks(me, ExampleData.sword));
        }

        [Fact]
        public void RefusedPicksAndEquips()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            // Out of reach
            DropNear(me, ExampleData.sword, 1, GlobalNetworkManager.Config.itemPickDistance + 2f);
            PickKey();
            Assert.Empty(me.Inventory.Items);
            // One pick a cool-down, however long the key is held
            DropNear(me, ExampleData.armor, 1);
            DropNear(me, ExampleData.armor, 1);
            // Holding the key for 5 frames still picks only one of the two armours; the next press
            // after the cool-down picks the second.
            PickKey(5);
            Assert.Equal(new[] { 1 }, Stacks(me, ExampleData.armor));
            PickKey();
            Assert.Equal(new[] { 1, 1 }, Stacks(me, ExampleData.armor));
            // Unmet requirement: level 3 armour on a level 1 character
            TestWorld.PressKey(UI.showInventoryKey);
            Entry(ExampleData.armor).OnClick();
            UI.equipment.Slots[ItemData.EquipablePosition.Body].OnClick();
            TestWorld.Run(3);
            Assert.Empty(me.Equipment.Equipments);
            // A refused equip keeps the armour selected, and it is cleared so later clicks start
            // fresh.
            Assert.NotNull(UI.SelectedItem);
            UI.DestroySelectedIcon();
            // Full inventory
            var capacity = me.Inventory.Capacity;
            // Two slots already hold one armour each. A single drop of (capacity − 2) full stacks
            // of ears fills every remaining slot.
            Give(me, ExampleData.goblinEar, (capacity - 2) * ExampleData.goblinEar.maxAmount);
            Assert.Equal(capacity, me.Inventory.Items.Count);
            DropNear(me, ExampleData.potion, 1);
            PickKey();
            // With no free slot the potion stays on the ground.
            Assert.Equal(0, me.Inventory.CountItemByDataName(ExampleData.potion.name));
            Assert.Contains(Object.FindObjectsOfType<CharacterItemDrop>(), d => d.DataName == ExampleData.potion.name);
        }

        [Fact]
        public void ItemsEquipmentAndHotKeysComeBackWithTheCharacter()
        {
            // A fresh data folder. Passing the same folder to the second Start reloads what the
            // first world saved.
            var folder = TestWorld.NewDataFolder();
            TestWorld.Start(HostType.Multiplayer, folder);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Give(me, ExampleData.potion, 3);
            Give(me, ExampleData.sword, 1);
            TestWorld.PressKey(UI.showInventoryKey);
            Entry(ExampleData.sword).OnClick();
            UI.equipment.Slots[ItemData.EquipablePosition.Hand1].OnClick();
            SetPotionOnFirstHotKey();
            TestWorld.Seconds(1f);

            TestWorld.Start(HostType.Multiplayer, folder);
            // This time the host button goes straight to the saved character list; no character is
            // created again.
            TestWorld.Lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.Lobby.StartGame();
            // The player and the play state are both awaited before reading the restored
            // character.
            TestWorld.Until(() => PlayerCharacterHandler.Me != null && GlobalNetworkManager.State == GameState.Play);
            TestWorld.Run(5);
            me = PlayerCharacterHandler.Me;
            Assert.Equal(new[] { 3 }, Stacks(me, ExampleData.potion));
            Assert.Equal(ExampleData.sword.name, me.Equipment.MainWeapon.DataName);
            var slot = UI.hotkeys.hotkeys[0];
            // Both the hotkey's stored name and the slot's shown item must come back.
            Assert.Equal(ExampleData.potion.name, slot.hotkeySlot.ActivatePotionItemDataName);
            Assert.Equal(ExampleData.potion.name, slot.activateItem.characterItem.DataName);
        }
    }
}
