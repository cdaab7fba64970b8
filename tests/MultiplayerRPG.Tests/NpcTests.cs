/*
 * Plays the example map as a multiplayer host and checks NPC talk, quests, the shop and NPC damage
 * through simulated input: button, axis and mouse state are set on Input, then frames are pumped
 * with TestWorld.Run, Seconds or Until so the controllers see them. The helpers build on each
 * other: Press holds a button for one frame, WalkUpAndTalk walks forward until well inside the
 * talk distance and presses the talk key, ChooseMenu clicks a dialog menu by index, and Buy and
 * EnterAmount go through the shop and the amount window. The tests rely on the example map and
 * data: the merchant is reached by walking forward, goblins are the scene's MonsterHandler
 * objects, and the merchant's first menus are Any work?, Show me your wares and Bye.
 */
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class NpcTests
    {
        /// <summary>
        /// A property, so it reads the in-game UI's current dialog each time, also after a restart.
        /// </summary>
        static UINpcDialogController Dialog { get { return UIInGameController.Singleton.npcDialog; } }

        static NpcHandler Merchant()
        {
            // First throws if no NPC uses the merchant data, which fails the test at once.
            return Object.FindObjectsOfType<NpcHandler>().First(npc => npc.Data == ExampleData.merchant);
        }

        static void Press(string button)
        {
            // Held for one frame and released, then three more frames so the reaction, such as a
            // dialog opening, has happened before the caller asserts.
            Input.SetButton(button, true);
            TestWorld.Run(1);
            Input.SetButton(button, false);
            TestWorld.Run(3);
        }

        /// <summary>Walks up to the merchant with the keys and talks with the active-target key.</summary>
        static void WalkUpAndTalk(PlayerCharacterHandler me)
        {
            var merchant = Merchant();
            Input.SetAxis("Vertical", 1f);
            // Stops at 80 % of npcTalkDistance, leaving a margin inside the talk range; with a 1 m
            // talk distance the walk ends below 0.8 m.
            TestWorld.Until(() => me.ClosestDistanceBetweenColliders(merchant) < GlobalNetworkManager.Config.npcTalkDistance * 0.8f, 500);
            Input.SetAxis("Vertical", 0f);
            // Two frames with the axis at zero before the key, so the character is standing still
            // when it talks.
            TestWorld.Run(2);
            Press("ActiveTarget");
        }

        /// <summary>A click on the merchant: the player walks up to it and talks.</summary>
        static void ClickMerchant()
        {
            TestWorld.Run(1);
            // The merchant's world x and z are used directly as the screen x and y of the click.
            Input.mousePosition = new Vector3(ExampleMap.MerchantPosition.x, ExampleMap.MerchantPosition.z, 0f);
            Input.SetMouseButton(0, true);
            TestWorld.Run(1);
            Input.SetMouseButton(0, false);
            // 1.5 seconds gives the character time to walk up and for the talk to open.
            TestWorld.Seconds(1.5f);
        }

        static void ChooseMenu(int index)
        {
            // index counts the menu entries in container order; in the merchant's first dialog 0,
            // 1 and 2 are Any work?, Show me your wares and Bye.
            Dialog.talkDialogLayout.menuContainer.GetComponentsInChildren<UINpcDialogMenu>()[index].OnMenuClick();
            TestWorld.Run(3);
        }

        static void Kill(MonsterHandler goblin, PlayerCharacterHandler me)
        {
            // The large damage is expected to kill in one hit; five frames let the death and its
            // effects go through before the caller checks them.
            goblin.ReceiveDamage(me, 10000, true);
            TestWorld.Run(5);
        }

        static void EnterAmount(int amount)
        {
            var itemAmount = UIInGameController.Singleton.itemAmount;
            Assert.True(itemAmount.IsVisible);
            // The amount is typed into the field as text and confirmed, as a player would enter
            // it.
            itemAmount.amountField.text = amount.ToString();
            itemAmount.OnEnterAmount();
            TestWorld.Run(3);
        }

        /// <summary>The shop's item, then the inventory window: the amount asked, then bought.</summary>
        static void Buy(int shopIndex, int amount)
        {
            var ui = UIInGameController.Singleton;
            // shopIndex counts the shop's items in container order; picking one and then the
            // inventory window is what opens the amount window.
            Dialog.shopDialogLayout.sellItemContainer.GetComponentsInChildren<UIItem>()[shopIndex].OnClick();
            ui.inventory.OnClick();
            EnterAmount(amount);
        }

        static int Count(PlayerCharacterHandler me, ItemData item)
        {
            return me.Inventory.CountItemByDataName(item.name);
        }

        [Fact]
        public void TalkShowsTheDialogAndItsMenusMoveOnOrClose()
        {
            TestWorld.Start(HostType.Multiplayer);
            // Set on the player prototype before entering, so the character spawned afterwards
            // uses the example's controller mode, which the click in ClickMerchant needs.
            GlobalNetworkManager.Config.playerCharacterHandlerPrototype.GetComponent<PlayerMixInputController>().controllerMode = TestWorld.ExampleControllerMode;
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            ClickMerchant();
            Assert.True(Dialog.IsVisible);
            Assert.True(Dialog.talkDialogLayout.gameObject.activeSelf);
            Assert.Equal("Welcome, traveller.", Dialog.talkDialogLayout.labelMessage.text);
            Assert.Equal(new[] { "Any work?", "Show me your wares", "Bye" },
                Dialog.talkDialogLayout.menuContainer.GetComponentsInChildren<UINpcDialogMenu>().Select(m => m.labelMessage.text));

            // Any work? must replace the talk layout with the quest layout; declining returns to
            // the greeting without adding a quest.
            ChooseMenu(0);
            Assert.True(Dialog.questDialogLayout.gameObject.activeSelf);
            Assert.False(Dialog.talkDialogLayout.gameObject.activeSelf);
            Assert.Equal("Goblin Hunt", Dialog.questDialogLayout.uiQuestInformation.labelTitle.text);
            Dialog.questDialogLayout.OnDeclineQuestClick();
            TestWorld.Run(3);
            Assert.Empty(me.Quests.Quests);
            Assert.Equal("Welcome, traveller.", Dialog.talkDialogLayout.labelMessage.text);

            ChooseMenu(1);
            // Show me your wares must open the shop, listing the potion and then the sword.
            Assert.True(Dialog.shopDialogLayout.gameObject.activeSelf);
            Assert.Equal(new[] { ExampleData.potion.name, ExampleData.sword.name },
                Dialog.shopDialogLayout.sellItemContainer.GetComponentsInChildren<UIItem>().Select(i => i.characterItem.DataName));

            // The merchant is clicked again to get back to the talk menu, where index 2 is Bye;
            // Bye must close the dialog and clear the talk target.
            ClickMerchant();
            ChooseMenu(2);
            Assert.False(Dialog.IsVisible);
            Assert.Null(me.NpcTalkHandler.TargetNpcTalk);
        }

        /// <summary>The talk key on each side of the merchant, 0.5 m and 0.9 m between the bodies (the talk distance is 1 m).</summary>
        [Fact]
        public void TheTalkKeyOpensTheMerchantFromEachSideWithinTheTalkDistance()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var merchant = Merchant();
            // Every gap is tried on all four sides, eight placements in all, closing the dialog
            // with Bye after each.
            foreach (var gap in new[] { 0.5f, 0.9f })
            foreach (var side in new[] { Vector3.right, Vector3.forward, -Vector3.right, -Vector3.forward })
            {
                // Places the character so the gap between the colliders equals gap: half of both
                // colliders' widths plus gap from the merchant's centre; for example two 1 m wide
                // bodies and a gap of 0.5 put it 1.5 m away.
                me.Teleport(merchant.transform.position + side * ((me.PhysicCollider.bounds.size.x + merchant.PhysicCollider.bounds.size.x) / 2f + gap));
                TestWorld.Run(2);
                // Checked to two decimal places, so a placement error shows up here rather than as
                // a failed talk.
                Assert.Equal(gap, me.ClosestDistanceBetweenColliders(merchant), 2);
                Press("ActiveTarget");
                Assert.True(Dialog.IsVisible, gap + " m at " + side);
                ChooseMenu(2);
            }
        }

        [Fact]
        public void AcceptedQuestProgressesWithKillsAndRewardsOnceAndIsSaved()
        {
            var folder = TestWorld.NewDataFolder();
            TestWorld.Start(HostType.Multiplayer, folder);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var ui = UIInGameController.Singleton;
            WalkUpAndTalk(me);
            // Any work? opens the Goblin Hunt quest, which is accepted this time.
            ChooseMenu(0);
            Dialog.questDialogLayout.OnAcceptQuestClick();
            TestWorld.Run(3);
            Assert.Equal(ExampleData.goblinHunt.name, me.Quests.Quests.Single().dataName);
            Assert.Equal("Come back when it is done.", Dialog.talkDialogLayout.labelMessage.text);
            // The follow-up message's first menu is chosen before the hunt starts.
            ChooseMenu(0);

            // Two goblins are needed, one for each kill of the 1/2 and 2/2 progress checked below.
            var goblins = Object.FindObjectsOfType<MonsterHandler>();
            Kill(goblins[0], me);
            // Q is expected to show the quest window with the current progress of the task.
            TestWorld.PressKey(KeyCode.Q);
            Assert.True(ui.quests.IsVisible);
            Assert.Equal("Kill Goblin 1/2 Times", ui.quests.Quests.Single().Tasks.Single().labelDescription.text);
            // Pressed where the character still stands, inside the talk range from the earlier
            // walk; an unfinished quest only repeats the reminder.
            Press("ActiveTarget");
            ChooseMenu(0);
            Assert.Equal("Come back when it is done.", Dialog.talkDialogLayout.labelMessage.text);
            ChooseMenu(0);

            Kill(goblins[1], me);
            TestWorld.PressKey(KeyCode.Q);
            Assert.Equal("Kill Goblin 2/2 Times", ui.quests.Quests.Single().Tasks.Single().labelDescription.text);
            // Money and experience are read before turning the quest in, so the rewards are
            // checked as differences.
            var money = me.Inventory.Money;
            var exp = me.Status.Exp;
            Press("ActiveTarget");
            ChooseMenu(0);
            Assert.Equal("Thank you!", Dialog.talkDialogLayout.labelMessage.text);
            Assert.True(me.Quests.Quests.Single().IsClear);
            Assert.Equal(money + ExampleData.goblinHunt.rewardMoney, me.Inventory.Money);
            Assert.Equal(exp + ExampleData.goblinHunt.rewardExp, me.Status.Exp);
            Assert.Equal(2, Count(me, ExampleData.potion));
            // Talking again after the quest is cleared must show the thank-you message without
            // paying money or potions a second time.
            ChooseMenu(0);
            Press("ActiveTarget");
            ChooseMenu(0);
            Assert.Equal("Thank you!", Dialog.talkDialogLayout.labelMessage.text);
            Assert.Equal(money + ExampleData.goblinHunt.rewardMoney, me.Inventory.Money);
            Assert.Equal(2, Count(me, ExampleData.potion));

            TestWorld.Seconds(1f); // the server's auto-save
            // Exit returns to the lobby; the second start on the same folder must load the cleared
            // quest and the rewarded money.
            ui.exit.OnClickExit();
            TestWorld.Until(() => GlobalNetworkManager.State == GameState.Lobby);
            TestWorld.Start(HostType.Multiplayer, folder);
            TestWorld.Lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.Lobby.StartGame();
            // Waits both for the local player to spawn and for the play state.
            TestWorld.Until(() => PlayerCharacterHandler.Me != null && GlobalNetworkManager.State == GameState.Play);
            me = PlayerCharacterHandler.Me;
            Assert.True(me.Quests.Quests.Single().IsClear);
            Assert.Equal(money + ExampleData.goblinHunt.rewardMoney, me.Inventory.Money);
        }

        [Fact]
        public void BuyingTakesMoneyAndSellingPaysTheSellPrice()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            // Killing every goblin is expected to leave exactly 20 money, all of which the
            // purchase below spends.
            foreach (var goblin in Object.FindObjectsOfType<MonsterHandler>())
                Kill(goblin, me);
            Assert.Equal(20, me.Inventory.Money);
            WalkUpAndTalk(me);
            ChooseMenu(1);
            TestWorld.PressKey(KeyCode.I);
            // Two potions cost the whole 20 money, leaving 0.
            Buy(0, 2);
            Assert.Equal(0, me.Inventory.Money);
            Assert.Equal(2, Count(me, ExampleData.potion));

            var ui = UIInGameController.Singleton;
            // Selling runs the other way: the inventory item, then the shop layout, then the
            // amount; one potion adds its sellPrice to 0 money.
            ui.inventory.Items.First(i => i.characterItem.DataName == ExampleData.potion.name).OnClick();
            Dialog.shopDialogLayout.OnClick();
            EnterAmount(1);
            Assert.Equal(ExampleData.potion.sellPrice, me.Inventory.Money);
            Assert.Equal(1, Count(me, ExampleData.potion));
        }

        [Fact]
        public void AnNpcTakesDamageOnlyFromTheAttackersOfItsSetting()
        {
            TestWorld.Start(HostType.Multiplayer);
            // Changed on the prototype before entering the game, so the merchant spawned
            // afterwards takes damage from monsters only.
            GlobalNetworkManager.Config.npcHandlerPrototype.receivingDamage = NpcHandler.ReceivingDamage.MONSTER;
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var merchant = Merchant();
            var hp = merchant.Status.CurrentHp;
            // The player's 10 damage must leave the hp unchanged, while a goblin's 10 must be
            // taken in full.
            merchant.ReceiveDamage(me, 10, true);
            Assert.Equal(hp, merchant.Status.CurrentHp);
            merchant.ReceiveDamage(TestWorld.Goblins()[0], 10, true);
            Assert.Equal(hp - 10, merchant.Status.CurrentHp);
        }

        [Fact]
        public void TalkingOutOfRangeAndBuyingWithoutMoneyOrRoomAreRefused()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            // The test starts out of talk range, so both the key and a direct NpcTalk call must be
            // refused: no dialog and no talk target.
            Assert.True(me.ClosestDistanceBetweenColliders(Merchant()) > GlobalNetworkManager.Config.npcTalkDistance);
            Press("ActiveTarget");
            me.NpcTalkHandler.NpcTalk(Merchant());
            TestWorld.Run(3);
            Assert.False(Dialog.IsVisible);
            Assert.Null(me.NpcTalkHandler.TargetNpcTalk);

            WalkUpAndTalk(me);
            ChooseMenu(1);
            // With no money, one potion cannot be bought.
            Buy(0, 1);
            Assert.Equal(0, Count(me, ExampleData.potion));

            // One potion more than the minimum inventory can hold; for example a capacity of 20
            // and a maxAmount of 10 give 201.
            var moreThanRoom = GlobalNetworkManager.Config.minInventoryCapacity * ExampleData.potion.maxAmount + 1;
            // Exactly the cost of that many at the sell item's price, so money is no reason for a
            // refusal and only the missing room is left.
            var price = moreThanRoom * ExampleData.merchantScript.dialogs[2].sellItems[0].price;
            me.Inventory.Money = price;
            Buy(0, moreThanRoom);
            // A refused purchase must take no money and add no items.
            Assert.Equal(price, me.Inventory.Money);
            Assert.Empty(me.Inventory.Items);
        }
    }
}
