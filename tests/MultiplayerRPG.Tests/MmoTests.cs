/*
 * Drives the MMO mode, where a login server, a game server and a database work together, through
 * the lobby UI and the network events; the mysql flag picks the MySQL handler instead of LiteDB.
 * Tests subscribe handlers to LoginNetworkManager.Events around the step they wait for and remove
 * them afterwards, so later tests do not receive stale callbacks. SetCredentials writes into the
 * lobby's input fields before a Host, Server or Join click, which then submits them. Two handler
 * subclasses throw from SaveInventoryDatabase to simulate a connection lost partway through a
 * character save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class MmoTests
    {
        [Fact]
        public void AccountAndCharactersOnLiteDB()
        {
            // false selects the LiteDB handler.
            RunJob(false);
        }

        [Fact]
        public void AccountAndCharactersOnMariaDB()
        {
            // true selects the MySQL handler, so this test needs a reachable MySQL or MariaDB
            // server.
            RunJob(true);
        }

        /// <summary>
        /// MMO host: a new account logs in, creates two, deletes one and selects the other (the login server answers with
        /// the game server); a new start of the program on the same data as a dedicated server (Server button) takes the
        /// same account's Join and lists the one left; a second load of the account's characters is done only with that one.
        /// </summary>
        static void RunJob(bool mysql)
        {
            // One data folder for both starts, so the second start sees what the first one stored.
            var folder = TestWorld.NewDataFolder();
            // The first ten hex characters of a new Guid make every username and character name
            // unique per run, so they cannot collide with rows left by earlier runs on a shared
            // database.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            TestWorld.Start(HostType.MMO, folder, mysql);
            var lobby = TestWorld.Lobby;
            SetCredentials("u" + tag, "secret");
            lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            // A brand-new account must start with no characters.
            Assert.Empty(lobby.characterListScene.SelectableCharacters);
            TestWorld.CreateCharacter("A" + tag, ExampleData.warrior);
            TestWorld.CreateCharacter("B" + tag, ExampleData.mage);
            var list = lobby.characterListScene;
            list.SelectableCharacters.Values.First(s => s.characterDatabase.CharacterName == "A" + tag).OnSelectClick();
            list.OnConfirmDeleteCharacterClick();
            // The delete is a network round trip, so frames are pumped until the list has shrunk
            // to one.
            TestWorld.Until(() => list.SelectableCharacters.Count == 1);
            list.SelectableCharacters.Values.Single().OnSelectClick();
            string answer = null;
            // Records the scene and port of the game server the login server sends back; the
            // address is left out of the compared string.
            LoginNetworkManagerEvents.GameServerConnectionEvent onAnswer = (scene, address, port) => answer = scene + ":" + port;
            LoginNetworkManager.Events.onGameServerReceived += onAnswer;
            lobby.StartGame();
            TestWorld.Until(() => answer != null);
            // Removed right after the answer so this handler does not fire in later tests.
            LoginNetworkManager.Events.onGameServerReceived -= onAnswer;
            Assert.Equal(ExampleScene.MapScene + ":" + ExampleScene.GamePort, answer);

            // The second start uses the Server button, and Until waits for the map scene's game
            // server to be registered with the login server; only then is Join attempted.
            TestWorld.Start(HostType.MMO, folder, mysql);
            lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnServerButtonClick();
            TestWorld.Until(() => LoginNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene));
            SetCredentials("u" + tag, "secret");
            lobby.lobbyStartScene.OnJoinButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            Assert.Equal(new[] { "B" + tag }, lobby.characterListScene.SelectableCharacters.Values.Select(s => s.characterDatabase.CharacterName));

            PlayerDatabase player = null;
            // player is used on the next line, so the handler's callback is expected to fire
            // before GetPlayerByUsername returns.
            GlobalNetworkManager.DatabaseHandler.GetPlayerByUsername("u" + tag, p => player = p);
            player.UpdateRequireDatabases();
            // loaded starts at -1, so the assertion also fails if the callback is never called.
            var loaded = -1;
            player.UpdateRequireDatabases(() => loaded = player.Characters.Count);
            Assert.Equal(1, loaded);
        }

        /// <summary>
        /// A character save that fails while it stores the items again (a lost connection) keeps the rows it had: the
        /// skill level and the item.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedCharacterSaveKeepsItsRows(bool mysql)
        {
            TestWorld.Start(HostType.MMO, null, mysql);
            var handler = GlobalNetworkManager.DatabaseHandler;
            var character = new CharacterDatabase();
            // PlayerId is made from the new character id, which keeps it unique without saving a
            // player.
            character.Id = handler.GenerateCharacterId();
            character.PlayerId = "p" + character.Id;
            character.DataName = ExampleData.warrior.name;
            character.SkillLevels.SaveRecord(new CharacterSkillLevelDatabase { characterId = character.Id, dataName = "PowerStrike", level = 1 });
            character.Inventory.SaveRecord(new CharacterItemDatabase { itemId = handler.GenerateItemId(), playerId = character.PlayerId, characterId = character.Id, dataName = ExampleData.potion.name, amount = 2 });
            // The first save goes through the normal handler and stores one skill level and one
            // item with amount 2.
            handler.SaveCharacterDatabase(character);
            var owner = new GameObject("failing");
            // Database handlers are added as components, so the failing subclass gets its own
            // GameObject; the cast lets both subclasses share one variable.
            var failing = mysql ? (BaseDatabaseHandler)owner.AddComponent<ItemSaveFailsOnMySQL>() : owner.AddComponent<ItemSaveFailsOnLiteDB>();
            // The second save of the same character throws at the inventory step, and the
            // exception is expected to reach the caller rather than be swallowed.
            Assert.Throws<InvalidOperationException>(() => failing.SaveCharacterDatabase(character));
            CharacterDatabase saved = null;
            handler.GetCharacter(character.Id, c => saved = c);
            // Loaded through the normal handler and filled by UpdateRequireDatabases before its
            // skill levels and items are counted.
            saved.UpdateRequireDatabases();
            Assert.Single(saved.SkillLevels);
            Assert.Equal(2, saved.Inventory.Values.Single().amount);
        }

        /// <summary>
        /// Only the inventory save is overridden, so SaveCharacterDatabase runs as in
        /// LiteDBDatabaseHandler up to the point where items are written, then throws.
        /// </summary>
        class ItemSaveFailsOnLiteDB : LiteDBDatabaseHandler
        {
            public override void SaveInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
            {
                throw new InvalidOperationException("Lost connection");
            }
        }

        class ItemSaveFailsOnMySQL : MySQLDatabaseHandler
        {
            /// <summary>
            /// Sets the user, password and database name this handler connects with; the test
            /// database server must accept them.
            /// </summary>
            public ItemSaveFailsOnMySQL()
            {
                username = password = "rpg";
                databaseName = "multiplayerrpg";
            }

            public override void SaveInventoryDatabase(CharacterItemDatabase item, Action<DatabaseResult> result = null)
            {
                throw new InvalidOperationException("Lost connection");
            }
        }

        /// <summary>
        /// Each refusal reaches the lobby's error event with its code: a short username, one with other characters, a
        /// taken character name (the error dialog says so; a new one is then made), no game server for the map (this
        /// program hosts none), a wrong password, and, on a dedicated server, an account another program has logged in.
        /// </summary>
        [Fact]
        public void RefusalsReachTheLobbyWithTheirCodes()
        {
            TestWorld.Start(HostType.MMO);
            // Set before any button, so no start in this test hosts a game server, which is what
            // makes StartGame refuse with ErrorSceneNotReady.
            GlobalNetworkManager.Singleton.hostGameServer = false;
            var lobby = TestWorld.Lobby;
            var dialog = UIGameSceneController.Singleton.messageDialog;
            Assert.False(dialog.IsVisible);
            var errors = new List<short>();
            // Collects the code of each client error the login side raises, in arrival order.
            GenericNetworkManagerEvents.ClientErrorEvent onError = message => errors.Add(message.errorCode);
            LoginNetworkManager.Events.onClientError += onError;
            try
            {
                // Clicks, waits for the first error, then runs five more frames so a second,
                // unexpected error would also be caught; exactly the one code must arrive and the
                // message dialog must be showing.
                Action<Action, short> refused = (click, code) =>
                {
                    errors.Clear();
                    click();
                    TestWorld.Until(() => errors.Count > 0);
                    TestWorld.Run(5);
                    Assert.Equal(new[] { code }, errors);
                    Assert.True(dialog.IsVisible);
                };
                SetCredentials("abc", "secret");
                // "abc" is refused for its length.
                refused(lobby.lobbyStartScene.OnHostButtonClick, MsgErrorFromServer.ErrorInvalidLoginUserNameLength);
                SetCredentials("bad name", "secret");
                refused(lobby.lobbyStartScene.OnHostButtonClick, MsgErrorFromServer.ErrorInvalidLoginUserName);
                // Refused logins must leave the lobby on the main menu.
                Assert.Equal(UILobbyController.SceneState.MainMenu, lobby.sceneState);

                SetCredentials("player_one", "secret");
                lobby.lobbyStartScene.OnHostButtonClick();
                TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
                // Yes closes the dialog left open by the last refusal before the valid account
                // goes on.
                dialog.buttonYes.onClick.Invoke();
                Assert.False(dialog.IsVisible);
                // Alpha is created once, then the create scene is opened again with the same name
                // so the server refuses the duplicate.
                TestWorld.CreateCharacter("Alpha");
                lobby.characterListScene.OnCreateCharacterClick();
                lobby.characterCreateScene.inputCharacterName.text = "Alpha";
                refused(lobby.characterCreateScene.OnConfirmCreateCharacterClick, MsgErrorFromServer.ErrorCharacterNameAlreadyExists);
                Assert.Equal("Character name already exists", UIGameSceneController.Singleton.messageDialog.Message);
                // A new name is then accepted, which brings the list to two characters.
                TestWorld.CreateCharacter("Gamma");
                Assert.Equal(2, lobby.characterListScene.SelectableCharacters.Count);
                refused(lobby.StartGame, MsgErrorFromServer.ErrorSceneNotReady);
                // Back to the main menu so the next login attempt can be made.
                lobby.OnBackClick();

                SetCredentials("player_one", "wrong");
                refused(lobby.lobbyStartScene.OnHostButtonClick, MsgErrorFromServer.ErrorInvalidLoginAccount);
                Assert.Equal("Invalid username or password", dialog.Message);

                // From here this program runs as a dedicated server, and a separate NetworkClient
                // logs in as player_one first, so the lobby's Join with the same account must be
                // refused.
                lobby.lobbyStartScene.OnServerButtonClick();
                var other = new NetworkClient();
                var otherLoggedIn = false;
                // The flag is set when the server sends the player message, which marks the other
                // login as accepted before Join is tried.
                other.RegisterHandler(MsgPlayerReceiveFromServer.MsgId, message => otherLoggedIn = true);
                other.Connect("localhost", ExampleScene.LoginPort);
                TestWorld.Until(() => other.isConnected);
                other.connection.Send(MsgLoginFromClient.MsgId, new MsgLoginFromClient { username = "player_one", password = "secret" });
                TestWorld.Until(() => otherLoggedIn);
                SetCredentials("player_one", "secret");
                refused(lobby.lobbyStartScene.OnJoinButtonClick, MsgErrorFromServer.ErrorAccountLoggedIn);
            }
            finally
            {
                // In finally so the handler is removed even when an assertion throws, keeping
                // later tests free of it.
                LoginNetworkManager.Events.onClientError -= onError;
            }
        }

        /// <summary>A Join to an address that is not this machine's fails as a connection does: the client is disconnected.</summary>
        [Fact]
        public void JoinToAnotherMachineIsRefused()
        {
            TestWorld.Start(HostType.MMO);
            var lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnServerButtonClick();
            // Join is attempted only once the map scene's game server is registered.
            TestWorld.Until(() => LoginNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene));
            var disconnected = false;
            GenericNetworkManagerEvents.GenericEvent onDisconnect = () => disconnected = true;
            LoginNetworkManager.Events.onClientDisconnect += onDisconnect;
            SetCredentials("player_one", "secret");
            // An unresolvable host name: the test expects the client to disconnect and the lobby
            // to fall back to the main menu.
            lobby.lobbyStartScene.inputNetworkAddress.text = "no.such.host";
            lobby.lobbyStartScene.OnJoinButtonClick();
            TestWorld.Until(() => disconnected);
            LoginNetworkManager.Events.onClientDisconnect -= onDisconnect;
            // Ten more frames let the lobby react to the disconnect before its state is checked.
            TestWorld.Run(10);
            Assert.Equal(UILobbyController.SceneState.MainMenu, lobby.sceneState);
        }

        /// <summary>
        /// Writes into the current lobby's input fields; TestWorld.Lobby is read each time, so
        /// after a new Start it reaches the new lobby.
        /// </summary>
        static void SetCredentials(string username, string password)
        {
            TestWorld.Lobby.lobbyStartScene.inputUsername.text = username;
            TestWorld.Lobby.lobbyStartScene.inputPassword.text = password;
        }
    }
}
