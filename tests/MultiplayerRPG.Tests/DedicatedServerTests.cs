/*
 * Servers are started in batch mode, without the lobby. The first test waits until the map scene
 * is ready and both the login and IAP servers list it as a game server, then checks the login,
 * chat and IAP servers. The second test opens a link to the login port and sends a link request
 * made under a wrong server secret, expecting a refusal and no registered scene.
 */
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class DedicatedServerTests
    {
        [Fact]
        public void BatchmodeStartsTheFourServersLinkedAndTheMapLoaded()
        {
            TestWorld.Start(HostType.Multiplayer, null, false, "-batchmode");
            TestWorld.Until(() => GameNetworkManager.Singleton.isMapSceneReady && IAPNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene)
                && LoginNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene));
            Assert.True(LoginNetworkManager.Singleton.isNetworkActive && ChatNetworkManager.Singleton.isNetworkActive && IAPNetworkManager.Singleton.isNetworkActive);
            // The login server runs without a client of its own.
            Assert.Null(LoginNetworkManager.Singleton.client);
            Assert.True(LoginNetworkManager.Singleton.IsSetChatConnectionConfig);
            Assert.True(LoginNetworkManager.Singleton.IsSetIAPConnectionConfig);
            Assert.Equal(ExampleScene.MapScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ALinkWithAWrongSecretIsRefused()
        {
            TestWorld.Start(HostType.Multiplayer, null, false, "-batchmode");
            TestWorld.Until(() => LoginNetworkManager.Singleton.GameServers.Count == 1);
            var client = new NetworkClient();
            bool? accepted = null;
            client.RegisterHandler(MsgConnectResponseBetweenServers.LoginToAnyMsgId, (msg) => accepted = msg.ReadMessage<MsgConnectResponseBetweenServers>().isSuccess);
            client.Connect("localhost", ExampleScene.LoginPort);
            TestWorld.Until(() => client.isConnected);
            var request = new MsgConnectRequestBetweenServers();
            // The request takes the secret in force when Init runs. Only this request is made with
            // the wrong one; the secret is restored at once for the rest of the world.
            GlobalNetworkManager.Singleton.serverSecret = "wrong-secret";
            request.Init("OtherMap", "localhost", 9999);
            GlobalNetworkManager.Singleton.serverSecret = ExampleScene.ServerSecret;
            client.connection.Send(MsgConnectRequestBetweenServers.GameToLoginMsgId, request);
            // The reply handler sets accepted, so waiting on HasValue waits for the answer itself.
            TestWorld.Until(() => accepted.HasValue);
            Assert.False(accepted.Value);
            Assert.False(LoginNetworkManager.Singleton.GameServers.ContainsScene("OtherMap"));
        }
    }
}
