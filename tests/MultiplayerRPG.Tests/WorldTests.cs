/*
 * Checks entering the world as a Multiplayer or MMO host, moving by keys and clicks, the pointer
 * over a window stopping a walk, spending status points, survival drain, saving on leave, spawn
 * points, and death with respawn. CaptureLog redirects Console.Out during a step so a test can
 * assert that no "Error:" was printed. HostAndEnter fills in the account fields before Host, which
 * an MMO host logs in with. AssertInWorld checks the state a freshly entered local player must be
 * in.
 */
using System;
using System.IO;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityStandardAssets.Cameras;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class WorldTests
    {
        static string CaptureLog(Action run)
        {
            // The original writer is kept so the finally block restores it even when run throws.
            var original = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(original);
                // The captured text is written back so it still appears in the test output.
                original.Write(log.ToString());
            }
            // Reached only when run returns normally; otherwise its exception propagates after the
            // restore.
            return log.ToString();
        }

        /// <summary>The lobby's Host with an account (the MMO host logs in with it), a new mage, Start game.</summary>
        static PlayerCharacterHandler HostAndEnter()
        {
            var start = TestWorld.Lobby.lobbyStartScene;
            start.inputUsername.text = "hero01";
            start.inputPassword.text = "secret01";
            start.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.CreateCharacter("Hero", ExampleData.mage);
            TestWorld.Lobby.StartGame();
            TestWorld.Until(() => PlayerCharacterHandler.Me != null && GlobalNetworkManager.State == GameState.Play);
            return PlayerCharacterHandler.Me;
        }

        static void AssertInWorld(PlayerCharacterHandler me, string name)
        {
            Assert.Equal(GameState.Play, GlobalNetworkManager.State);
            Assert.Equal(name, me.Status.CharacterName);
            Assert.True(me.isLocalPlayer);
            Assert.IsType<PlayerKeyInputController>(me.InputController);
            // The free-look camera must follow this player's transform.
            Assert.Same(me.transform, FreeLookCam.Singleton.Target);
            Assert.Same(me, GameNetworkManager.Singleton.RegisteredCharacterHandlers[me.CharacterId]);
            Assert.True(UIInGameController.Singleton.gameObject.activeInHierarchy);
            Assert.Equal(me.Status.StatusCalculation.MaxHp, me.Status.CurrentHp);
            // Only x and z are compared with the spawn position, to two decimals; height may
            // differ.
            Assert.Equal(ExampleMap.SpawnPosition.x, me.transform.position.x, 2);
            Assert.Equal(ExampleMap.SpawnPosition.z, me.transform.position.z, 2);
        }

        [Fact]
        public void MultiplayerHostEntersTheWorld()
        {
            TestWorld.Start(HostType.Multiplayer);
            PlayerCharacterHandler me = null;
            var log = CaptureLog(() =>
            {
                me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
                // The three seconds run inside the capture, so errors in the first frames of play
                // are caught too.
                TestWorld.Seconds(3f);
            });
            AssertInWorld(me, "Hero");
            Assert.DoesNotContain("Error:", log);
        }

        [Fact]
        public void MMOHostEntersTheWorldWithItsAccount()
        {
            TestWorld.Start(HostType.MMO);
            PlayerCharacterHandler me = null;
            var log = CaptureLog(() =>
            {
                me = HostAndEnter();
                TestWorld.Seconds(3f);
            });
            AssertInWorld(me, "Hero");
            // The character belongs to the account the MMO host logged in with.
            Assert.Equal(PlayerDatabase.me.playerId, me.PlayerId);
            Assert.DoesNotContain("Error:", log);
        }

        [Fact]
        public void KeysMoveThePlayer()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var start = me.transform.position;
            Input.SetAxis("Vertical", 1f);
            TestWorld.Seconds(1f);
            Input.SetAxis("Vertical", 0f);
            TestWorld.Run(2);
            var moved = me.transform.position - start;
            // One second forward must carry the player more than 5 units along z, with no sideways
            // drift and no change in height.
            Assert.True(moved.z > 5f);
            Assert.Equal(0f, moved.x, 2);
            Assert.Equal(start.y, me.transform.position.y, 2);
            var stopped = me.transform.position;
            TestWorld.Seconds(0.5f);
            // Exact equality: the player must not slide after the key is released.
            Assert.Equal(stopped, me.transform.position);
        }

        [Fact]
        public void MixControllerSwitchesBetweenClicksAndKeys()
        {
            TestWorld.Start(HostType.Multiplayer);
            // The example's player prefab carries the mix controller; in the example's mode it switches by the input.
            GlobalNetworkManager.Config.playerCharacterHandlerPrototype.GetComponent<PlayerMixInputController>().controllerMode = TestWorld.ExampleControllerMode;
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var keys = me.GetComponent<PlayerKeyInputController>();
            var clicks = me.GetComponent<PlayerPointClickInputController>();
            // Before any key input, the click controller is active and the key controller is
            // disabled.
            Assert.True(clicks.enabled);
            Assert.False(keys.enabled);
            Input.mousePosition = new Vector3(-6f, 4f, 0f);
            Input.SetMouseButton(0, true);
            TestWorld.Run(1);
            // The click plans its path on the agent that Awake left disabled.
            Assert.True(clicks.NavAgent.hasPath);
            Input.SetMouseButton(0, false);
            TestWorld.Seconds(2f);
            // The player must end within stopDistance (plus 0.01) of the point with x = -6 and z =
            // 4.
            Assert.True(Vector3.Distance(new Vector3(-6f, me.transform.position.y, 4f), me.transform.position) <= clicks.stopDistance + 0.01f);
            var reached = me.transform.position;
            Input.SetAxis("Horizontal", 1f);
            TestWorld.Run(1);
            // One frame of Horizontal input switches to the keys, and one frame after its release
            // switches back to clicks.
            Assert.True(keys.enabled);
            Assert.False(clicks.enabled);
            TestWorld.Seconds(1f);
            Input.SetAxis("Horizontal", 0f);
            TestWorld.Run(1);
            Assert.True(clicks.enabled);
            // One second east must add more than 5 units in x while z stays the same.
            Assert.True(me.transform.position.x > reached.x + 5f);
            Assert.Equal(reached.z, me.transform.position.z, 2);
        }

        [Fact]
        public void ThePointerOverAWindowStopsAWalk()
        {
            TestWorld.Start(HostType.Multiplayer);
            GlobalNetworkManager.Config.playerCharacterHandlerPrototype.GetComponent<PlayerMixInputController>().controllerMode = TestWorld.ExampleControllerMode;
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            TestWorld.PressKey(UIInGameController.Singleton.showInventoryKey);
            var stopped = Vector3.zero;
            var log = CaptureLog(() =>
            {
                Input.SetAxis("Vertical", 1f);
                TestWorld.Run(5);
                // Putting the inventory window under the pointer must stop the walk even though
                // Vertical is still held.
                UnityEngine.EventSystems.EventSystem.current.objectsUnderPointer.Add(UIInGameController.Singleton.inventory.gameObject);
                TestWorld.Run(1);
                stopped = me.transform.position;
                TestWorld.Seconds(0.5f);
                Input.SetAxis("Vertical", 0f);
            });
            Assert.Equal(stopped, me.transform.position);
            Assert.DoesNotContain("Error:", log);
        }

        [Fact]
        public void StatusPointsAreSpentThroughTheStatusWindowWhileAnyAreLeft()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var window = UIInGameController.Singleton.status;
            TestWorld.PressKey(UIInGameController.Singleton.showStatusKey);
            Assert.True(window.IsVisible);
            // A new character has no status points, so the click must add nothing.
            Assert.Equal(0, me.Status.StatusPoint);
            window.OnAddStrClick();
            TestWorld.Run(2);
            Assert.Equal(0, me.Status.AddStr);

            // Adding the first expList entry's experience gives one level and statusPointPerLevel
            // points; the label shows 5.
            me.Status.CollectExp += GlobalNetworkManager.Config.expList[0];
            TestWorld.Run(2);
            Assert.Equal(GlobalNetworkManager.Config.statusPointPerLevel, me.Status.StatusPoint);
            Assert.Equal("5", window.labelStatusPoint.text);
            var str = me.Status.StatusCalculation.TotalStatus.statusStr;
            window.OnAddStrClick();
            window.OnAddAgiClick();
            window.OnAddIntClick();
            TestWorld.Run(2);
            // Each click spends one point, so 5 - 3 = 2 remain.
            Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { me.Status.AddStr, me.Status.AddAgi, me.Status.AddInt, me.Status.StatusPoint });
            Assert.Equal(str + 1, me.Status.StatusCalculation.TotalStatus.statusStr);
            Assert.Equal("2", window.labelStatusPoint.text);
        }

        [Fact]
        public void SurvivalDrainsFoodAndWaterOverTime()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var calculation = me.Status.StatusCalculation;
            var food = me.Status.CurrentFood;
            var water = me.Status.CurrentWater;
            TestWorld.Seconds(10f);
            // After 10 s, food must equal the start minus 10 × DrainFood, to one decimal, with hit
            // points still full.
            Assert.Equal(food - 10f * calculation.DrainFood, me.Status.CurrentFood, 1);
            Assert.Equal(water - 10f * calculation.DrainWater, me.Status.CurrentWater, 1);
            Assert.Equal(calculation.MaxHp, me.Status.CurrentHp);
        }

        [Theory]
        [InlineData(HostType.Multiplayer)]
        [InlineData(HostType.MMO)]
        public void LeavingSavesAndEnteringAgainPutsTheCharacterWhereItWas(HostType hostType)
        {
            var folder = TestWorld.NewDataFolder();
            TestWorld.Start(hostType, folder);
            var me = HostAndEnter();
            // No autosave in between: leaving itself must save.
            GameNetworkManager.Singleton.autoSaveInterval = 1000f;
            Input.SetAxis("Horizontal", -1f);
            TestWorld.Seconds(1f);
            Input.SetAxis("Horizontal", 0f);
            TestWorld.Seconds(1f);
            var position = me.transform.position;
            // One second west must move the player past x = -5.
            Assert.True(position.x < -5f);

            UIInGameController.Singleton.exit.OnClickExit();
            // Waits for both the lobby and the end of the fade before hosting again.
            TestWorld.Until(() => TestWorld.Lobby.gameObject.activeInHierarchy && UIGameSceneController.Singleton.blackFade.CurrentFadeState == UIBlackFade.FadeState.FadeOutDone);
            Assert.Equal(GameState.Lobby, GlobalNetworkManager.State);
            TestWorld.Lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.Lobby.StartGame();
            // Me != me requires the new handler spawned from the save, not the old one.
            TestWorld.Until(() => PlayerCharacterHandler.Me != null && PlayerCharacterHandler.Me != me && GlobalNetworkManager.State == GameState.Play);
            TestWorld.Run(5);
            Assert.Equal(position.x, PlayerCharacterHandler.Me.transform.position.x, 1);
            Assert.Equal(position.z, PlayerCharacterHandler.Me.transform.position.z, 1);
        }

        [Fact]
        public void EverySpawnPointOfTheMapIsChosenAtRandomAndFoundByItsId()
        {
            TestWorld.Start(HostType.Multiplayer);
            TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            foreach (var id in new[] { "North", "South" })
            {
                // Two spawn points, North and South, are created inactive, placed at z = 30 and z
                // = -30, and then activated.
                var point = ExampleScene.Inactive<PlayerSpawnPoint>(id);
                point.id = id;
                point.transform.position = new Vector3(0f, 0f, id == "North" ? 30f : -30f);
                point.gameObject.SetActive(true);
            }
            Assert.Equal(new Vector3(0f, 0f, 30f), PlayerSpawnPoint.GetPlayerSpawnPointById("North"));
            Assert.Equal(new Vector3(0f, 0f, -30f), PlayerSpawnPoint.GetPlayerSpawnPointById("South"));
            var chosen = new System.Collections.Generic.HashSet<Vector3>();
            for (var i = 0; i < 100; ++i)
                chosen.Add(PlayerSpawnPoint.GetRandomPlayerSpawnPoint());
            // One hundred draws must hit three distinct positions: the two added here and one
            // more.
            Assert.Equal(3, chosen.Count);
        }

        [Fact]
        public void DeadCharacterCannotMoveAndRespawnsFullAtTheSpawnPoint()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var exit = UIInGameController.Singleton.exit;
            me.ReceiveDamage(null, 100000, true);
            TestWorld.Run(2);
            Assert.True(me.IsDead());
            Assert.True(exit.IsVisible);
            Assert.True(exit.respawnButton.gameObject.activeSelf);
            var position = me.transform.position;
            Input.SetAxis("Horizontal", -1f);
            TestWorld.Seconds(1f);
            Input.SetAxis("Horizontal", 0f);
            // While dead, a second of input must leave the position exactly unchanged.
            Assert.Equal(position, me.transform.position);
            exit.OnClickRespawn();
            TestWorld.Run(2);
            Assert.False(me.IsDead());
            Assert.Equal(me.Status.StatusCalculation.MaxHp, me.Status.CurrentHp);

            Input.SetAxis("Horizontal", -1f);
            // Walking west until death, for up to 5000 frames, ends in a fall to y ≤ -10.
            TestWorld.Until(() => me.IsDead(), 5000);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(me.transform.position.y <= -10f);
            exit.OnClickRespawn();
            TestWorld.Run(2);
            Assert.False(me.IsDead());
            // After the fall, respawning puts the player back at the spawn's x and z.
            Assert.Equal(ExampleMap.SpawnPosition.x, me.transform.position.x, 2);
            Assert.Equal(ExampleMap.SpawnPosition.z, me.transform.position.z, 2);
        }
    }
}
