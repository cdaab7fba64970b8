/*
 * Checks trades and duels between the host's player and a second player joined in the same
 * process. The host side goes through its windows: the context menu opened by the ActiveTarget
 * button, the trade and duel windows, and the request windows. The other side calls its handlers'
 * methods directly, or goes through OtherSends, which invokes a non-public command by reflection
 * with the host's netId. Every step runs a couple of frames before asserting, so state and windows
 * have updated. The first test restarts on the same data folder to read back what was saved.
 */
using System.Linq;
using System.Reflection;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class TradeDuelTests
    {
        static UIInGameController UI { get { return UIInGameController.Singleton; } }

        /// <summary>
        /// One frame after the release lets the input's effect settle before the caller goes on.
        /// </summary>
        static void Hold(string button, int frames)
        {
            Input.SetButton(button, true);
            TestWorld.Run(frames);
            Input.SetButton(button, false);
            TestWorld.Run(1);
        }

        /// <summary>The host's player activates the other one (the active-target key) and picks a context menu button.</summary>
        static void ActivateAndPick(PlayerCharacterHandler other, UnityEngine.UI.Button button)
        {
            // ActiveTarget is held for two frames. The asserts require the second player to be the
            // target and to be named "Other", so callers must join it under that name.
            Hold("ActiveTarget", 2);
            Assert.Same(other, PlayerCharacterHandler.Me.TargetActivePlayer);
            Assert.True(UI.playerContextMenu.IsVisible);
            Assert.Equal("Other", UI.playerContextMenu.labelTargetCharacterName.text);
            // Invoke runs the button's listeners just as a click would.
            button.onClick.Invoke();
            TestWorld.Run(2);
        }

        /// <summary>The host's player walks away until the condition holds.</summary>
        static void WalkAwayUntil(System.Func<bool> condition)
        {
            // Walking forward for at most 200 frames; Until fails the test if the condition does
            // not hold by then.
            Input.SetAxis("Vertical", 1f);
            TestWorld.Until(condition, 200);
            Input.SetAxis("Vertical", 0f);
            TestWorld.Run(2);
        }

        /// <summary>The other player's client sends a command naming the host's player (it has no windows in this process).</summary>
        static void OtherSends(Component handler, string command)
        {
            // GetMethod finds only a non-public instance method with this name. If the name is
            // wrong it returns null and the Invoke call throws NullReferenceException; overloads
            // would throw AmbiguousMatchException.
            handler.GetType().GetMethod(command, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { PlayerCharacterHandler.Me.netId });
            TestWorld.Run(2);
        }

        static int Potions(PlayerCharacterHandler player)
        {
            // Counts potions across all inventory stacks by data name.
            return player.Inventory.CountItemByDataName(ExampleData.potion.name);
        }

        [Fact]
        public void TwoPlayersTradePotionsForMoneyAndTheHostKeepsItAfterARestart()
        {
            // The same folder is used again after the trade, so the second Start reads what the
            // first world saved.
            var folder = TestWorld.NewDataFolder();
            TestWorld.Start(HostType.Multiplayer, folder);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            me.Inventory.AddItemByDataName(ExampleData.potion.name, 5);
            other.Inventory.Money = 100;
            TestWorld.Run(2);

            // The host asks through its context menu, and the other accepts through its handler.
            ActivateAndPick(other, UI.playerContextMenu.tradeButton);
            other.TradeHandler.AcceptTrade(me);
            TestWorld.Run(2);
            Assert.True(UI.trade.IsVisible);
            Assert.Equal("Other", UI.trade.labelTargetCharacterName.text);

            TestWorld.PressKey(KeyCode.I);
            // Selecting the potion and then clicking the offer area opens the amount dialog, where
            // 3 is entered.
            UI.inventory.Items.Single(i => i.characterItem.DataName == ExampleData.potion.name).OnClick();
            UI.trade.OnClickItemArea();
            Assert.True(UI.itemAmount.IsVisible);
            UI.itemAmount.amountField.text = "3";
            UI.itemAmount.OnEnterAmount();
            other.TradeHandler.SetOfferMoney(40);
            TestWorld.Run(2);
            // The host's window shows the other's money offer.
            Assert.Equal("40", UI.trade.labelTargetPlayerOfferMoney.text);

            UI.trade.lockButton.onClick.Invoke();
            other.TradeHandler.LockTrade();
            TestWorld.Run(2);
            // Both locked: an item dropped on the offer area is not taken.
            UI.inventory.Items.Single(i => i.characterItem.DataName == ExampleData.potion.name).OnClick();
            UI.trade.OnClickItemArea();
            Assert.False(UI.itemAmount.IsVisible);
            UI.trade.confirmButton.onClick.Invoke();
            other.TradeHandler.ConfirmTrade();
            // One second after both confirm lets the exchange finish and the window close.
            TestWorld.Seconds(1f);
            Assert.False(UI.trade.IsVisible);
            // The host gives 3 of its 5 potions and receives 40 money; the other pays 40 of its
            // 100. That is 2, 40 (the host starts with none), 3 and 60.
            Assert.Equal(new[] { 2, 40, 3, 60 }, new[] { Potions(me), me.Inventory.Money, Potions(other), other.Inventory.Money });

            TestWorld.Start(HostType.Multiplayer, folder);
            TestWorld.Lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            // Values.Single requires the restarted host's list to hold exactly this one character.
            var saved = TestWorld.Lobby.characterListScene.SelectableCharacters.Values.Single().characterDatabase;
            Assert.Equal(40, saved.Money);
            // Potions are summed over all saved stacks.
            Assert.Equal(2, saved.Inventory.Values.Where(i => i.DataName == ExampleData.potion.name).Sum(i => i.Amount));
        }

        [Fact]
        public void DeclinedOrAbandonedTradesMoveNothing()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            me.Inventory.Money = 50;
            other.Inventory.AddItemByDataName(ExampleData.potion.name, 5);
            TestWorld.Run(2);

            // The other declines the host's request; a late accept opens nothing.
            ActivateAndPick(other, UI.playerContextMenu.tradeButton);
            // After the decline, a late accept must not open the trade window.
            other.TradeHandler.DeclineTrade(me);
            TestWorld.Run(2);
            other.TradeHandler.AcceptTrade(me);
            TestWorld.Run(2);
            Assert.False(UI.trade.IsVisible);

            // The host declines the other's request (its client's command) in the request window; a late accept opens nothing.
            OtherSends(other.TradeHandler, "CmdSendTradeRequest");
            Assert.True(UI.tradeRequest.IsVisible);
            Assert.Equal("Other", UI.tradeRequest.labelCharacterName.text);
            UI.tradeRequest.declineButton.onClick.Invoke();
            TestWorld.Run(2);
            me.TradeHandler.AcceptTrade(other);
            TestWorld.Run(2);
            Assert.False(UI.tradeRequest.IsVisible);
            // The host's decline also resets the other's trade state.
            Assert.Equal(PlayerTradeHandler.TradeStateNone, other.TradeHandler.currentTradeState);

            // In a locked trade the other cancels: both sides are cleared and the host's window closes.
            ActivateAndPick(other, UI.playerContextMenu.tradeButton);
            other.TradeHandler.AcceptTrade(me);
            TestWorld.Run(2);
            UI.trade.lockButton.onClick.Invoke();
            other.TradeHandler.LockTrade();
            TestWorld.Run(2);
            // Declining during a locked trade cancels it on both sides.
            other.TradeHandler.DeclineTrade(me);
            TestWorld.Run(2);
            Assert.False(UI.trade.IsVisible);
            Assert.Equal(new[] { PlayerTradeHandler.TradeStateNone, PlayerTradeHandler.TradeStateNone }, new[] { me.TradeHandler.currentTradeState, other.TradeHandler.currentTradeState });

            // A third player's decline naming the host leaves the host's trade open; both offer and lock, then the host walks away.
            ActivateAndPick(other, UI.playerContextMenu.tradeButton);
            other.TradeHandler.AcceptTrade(me);
            TestWorld.Run(2);
            // JoinSecondPlayer returns the first handler not seen before, so it also adds a third
            // player. That player's decline names the host, which has no trade with it.
            TestWorld.JoinSecondPlayer("Third").TradeHandler.DeclineTrade(me);
            TestWorld.Run(2);
            Assert.True(UI.trade.IsVisible);
            // The money button opens the same amount dialog, where 30 is entered.
            UI.trade.offerMoneyButton.onClick.Invoke();
            UI.itemAmount.amountField.text = "30";
            UI.itemAmount.OnEnterAmount();
            other.TradeHandler.AddOfferItem(other.Inventory.GetItemByDataName(ExampleData.potion.name).ItemId, 2);
            TestWorld.Run(2);
            // The host's offer of 30 is recorded, and the other's offer holds one item entry.
            Assert.Equal(30, me.TradeHandler.tradeMoney);
            Assert.Single(other.TradeHandler.tradeItems);
            UI.trade.lockButton.onClick.Invoke();
            other.TradeHandler.LockTrade();
            // Walking away closes the locked trade, which clears the other's state and target.
            WalkAwayUntil(() => !UI.trade.IsVisible);
            Assert.Equal(PlayerTradeHandler.TradeStateNone, other.TradeHandler.currentTradeState);
            Assert.Null(other.TradeHandler.TargetPlayer);
            // Nothing moved: the host still has 0 potions and 50 money, and the other has 5
            // potions and 0 money.
            Assert.Equal(new[] { 0, 50, 5, 0 }, new[] { Potions(me), me.Inventory.Money, Potions(other), other.Inventory.Money });
        }

        [Fact]
        public void DuelsEndInAWinALossOrADraw()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);

            // Declined: no duel, a late accept opens none, and players do not hurt each other outside one.
            ActivateAndPick(other, UI.playerContextMenu.duelButton);
            other.DuelHandler.DeclineDuel(me);
            TestWorld.Run(2);
            other.DuelHandler.AcceptDuel(me);
            TestWorld.Run(2);
            Assert.False(UI.duel.IsVisible);
            // Thirty frames of attacking outside a duel must leave the other at full hit points.
            Hold("Fire1", 30);
            Assert.Equal(other.Status.StatusCalculation.MaxHp, other.Status.CurrentHp);

            // Time runs out: the other hurt the host more, so the host loses.
            TestWorld.Seconds(1f);
            ActivateAndPick(other, UI.playerContextMenu.duelButton);
            other.DuelHandler.AcceptDuel(me);
            TestWorld.Run(2);
            Assert.True(UI.duel.IsVisible);
            for (int i = 0; i < 3; ++i)
            {
                // Three attacks one second apart hurt the host.
                other.Attack(null);
                TestWorld.Seconds(1f);
            }
            Assert.True(me.Status.CurrentHpRate < 1f);
            // About three seconds into the duel, the countdown label begins with "0:03.".
            Assert.StartsWith("0:03.", UI.duel.labelDuelCountDown.text);
            // Waits up to 3500 frames for the countdown to end in the host's loss.
            TestWorld.Until(() => UI.duel.loseMessage.activeSelf, 3500);
            Assert.Null(other.DuelHandler.TargetPlayer);
            Assert.False(UI.duel.winMessage.activeSelf || UI.duel.drawMessage.activeSelf);

            // The other asks, the host accepts in the request window, then walks beyond the duel distance: a draw, whatever
            // the hit points.
            TestWorld.Seconds(3f);
            OtherSends(other.DuelHandler, "CmdSendDuelRequest");
            Assert.Equal("Other", UI.duelRequest.labelCharacterName.text);
            UI.duelRequest.acceptButton.onClick.Invoke();
            TestWorld.Run(2);
            Assert.Same(other, me.DuelHandler.TargetPlayer);
            // Hit points carry over from the last duel and the host is lower, yet leaving the
            // range must give a draw.
            Assert.True(me.Status.CurrentHpRate < other.Status.CurrentHpRate);
            WalkAwayUntil(() => UI.duel.drawMessage.activeSelf);
            // Walking away ends the duel once the colliders are farther apart than
            // playerDuelDistance.
            Assert.True(me.ClosestDistanceBetweenColliders(other) > GlobalNetworkManager.Config.playerDuelDistance);
            Assert.Null(other.DuelHandler.TargetPlayer);

            // A death: the one left standing wins.
            TestWorld.Start(HostType.Multiplayer);
            me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            ActivateAndPick(other, UI.playerContextMenu.duelButton);
            other.DuelHandler.AcceptDuel(me);
            TestWorld.Run(2);
            Input.SetButton("Fire1", true);
            TestWorld.Until(() => other.IsDead(), 1000);
            Input.SetButton("Fire1", false);
            // The win must show within 5 frames of the other's death.
            TestWorld.Until(() => UI.duel.winMessage.activeSelf, 5);
            Assert.Null(other.DuelHandler.TargetPlayer);
        }
    }
}
