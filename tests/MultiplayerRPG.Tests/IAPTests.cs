/*
 * Shop tests go through the in-game shop and the IAP server. The first opens the shop with P and
 * waits for its one product. A buy while the billing store is not paying must change nothing;
 * after SetPaying(true) the same click credits 500 money and a sword. The second obtains a valid
 * receipt, then sends the buy straight to the IAP port from a connection that never registered as
 * a game server, and expects no reply and no credit.
 */
using Example;
using Ixvavo.MultiplayerRPG;
using Ixvavo.UnityIAP;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class IAPTests
    {
        [Fact]
        public void TheShopListsTheProductRefusesAnUnpaidBuyAndCreditsAPaidOne()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var shop = UIInGameController.Singleton.shop;
            TestWorld.PressKey(KeyCode.P);
            Assert.True(shop.IsVisible);
            // The entries arrive only after the product list loads, so the test waits for them.
            TestWorld.Until(() => shop.Entries.Count == 1);
            TestWorld.Run(2);
            var entry = shop.Entries[0];
            Assert.Equal("Starter Pack", entry.labelTitle.text);
            var money = me.Inventory.Money;

            entry.OnClick();
            // Twenty frames give a refused buy time to come back before the money and the sword
            // are checked.
            TestWorld.Run(20);
            Assert.Equal(money, me.Inventory.Money);
            Assert.Equal(0, me.Inventory.CountItemByDataName(ExampleData.sword.name));

            // The billing store is static; from here on its purchases succeed.
            BillingStore.SetPaying(true);
            entry.OnClick();
            TestWorld.Until(() => me.Inventory.Money == money + 500);
            Assert.Equal(1, me.Inventory.CountItemByDataName(ExampleData.sword.name));
        }

        [Fact]
        public void ABuyFromAGameServerThatDidNotRegisterIsIgnored()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            TestWorld.Until(() => IAPNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene));
            var product = IAPManager<GameIAPProduct>.Instance.products[0];
            BillingStore.SetPaying(true);
            string receipt, transactionId;
            // A valid receipt comes first, so the only thing wrong with the request is its sender.
            Assert.True(BillingStore.Purchase(product.id, out receipt, out transactionId));
            var client = new NetworkClient();
            var replied = false;
            client.RegisterHandler(MsgBuyProductResponseFromIAPToGame.MsgId, (netMsg) => replied = true);
            client.Connect("localhost", ExampleScene.IAPPort);
            TestWorld.Until(() => client.isConnected);
            var money = me.Inventory.Money;
            client.connection.Send(IAPNetworkManagerMessage.BuyProductId, new MsgBuyProductFromClient { userId = me.CharacterId, productId = product.id, storeId = product.id, receipt = receipt, transactionId = transactionId, gameSecretKey = "key" });
            TestWorld.Run(20);
            // The handler never fired, so the IAP server did not answer at all.
            Assert.False(replied);
            Assert.Equal(money, me.Inventory.Money);
        }
    }
}
