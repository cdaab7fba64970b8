/*
 * Exercises the lobby and the LiteDB database handler inside a running test world. Each test
 * starts a fresh world with TestWorld.Start, drives the lobby's buttons, and pumps frames with Run
 * or Until before it asserts. The first test reuses one data folder across two starts, so the
 * second start reads what the first one stored. The database test calls the handler's
 * callback-style methods through Get, which turns each callback into a return value and fails if
 * the callback never fires, so every query is expected to answer before it returns.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class LobbyTests
    {
        [Fact]
        public void HostCreatesTwoDeletesOneAndTheOtherIsListedAfterARestart()
        {
            var folder = TestWorld.NewDataFolder();
            TestWorld.Start(HostType.Multiplayer, folder);
            var lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnHostButtonClick();
            // Hosting takes several frames, so frames are pumped until the lobby has switched to
            // the character list before any character is created.
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.CreateCharacter("Alpha", ExampleData.warrior);
            TestWorld.CreateCharacter("Beta", ExampleData.mage);
            var list = lobby.characterListScene;
            Assert.Equal(2, list.SelectableCharacters.Count);
            // With characters present, one is expected to be selected already, with its preview
            // actor built.
            Assert.NotNull(list.selectedCharacter.actor);
            list.SelectableCharacters.Values.First(s => s.characterDatabase.CharacterName == "Alpha").OnSelectClick();
            // The confirm handler deletes whichever character is selected, so Alpha is selected
            // first; two frames give the list time to drop it.
            list.OnConfirmDeleteCharacterClick();
            TestWorld.Run(2);
            Assert.Equal(new[] { "Beta" }, list.SelectableCharacters.Values.Select(s => s.characterDatabase.CharacterName));
            // Opening the create scene and then going back must return to the list, not to the
            // main menu.
            list.OnCreateCharacterClick();
            lobby.OnBackClick();
            Assert.Equal(UILobbyController.SceneState.CharacterList, lobby.sceneState);
            // A second back leaves the lobby and must stop the network, which the next Start on
            // this folder relies on.
            lobby.OnBackClick();
            Assert.Equal(UILobbyController.SceneState.MainMenu, lobby.sceneState);
            Assert.False(LoginNetworkManager.Singleton.isNetworkActive);

            // The same folder as before, so the characters listed now can only come from what the
            // first start stored.
            TestWorld.Start(HostType.Multiplayer, folder);
            lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            var names = lobby.characterListScene.SelectableCharacters.Values.Select(s => s.characterDatabase.CharacterName).ToArray();
            Assert.Equal(new[] { "Beta" }, names);
            // DataName is compared with the mage asset's name, which shows the character's class
            // is stored by name.
            Assert.Equal(ExampleData.mage.name, lobby.characterListScene.SelectableCharacters.Values.First().characterDatabase.DataName);

            lobby.StartGame();
            TestWorld.Until(() => GameNetworkManager.Singleton.CurrentSceneName == ExampleScene.MapScene);
        }

        [Fact]
        public void StartGameWithNoCharacterIsIgnored()
        {
            TestWorld.Start(HostType.Multiplayer);
            var lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            lobby.StartGame();
            TestWorld.Run(10);
            Assert.Equal(UILobbyController.SceneState.CharacterList, lobby.sceneState);
            Assert.Equal(GameState.Lobby, GlobalNetworkManager.State);
        }

        [Fact]
        public void LiteDBHandlerRoundTripsRecordsAndAnswersNullOrEmptyWhereNothingMatches()
        {
            TestWorld.Start(HostType.Multiplayer);
            // The multiplayer host is expected to use the LiteDB handler; IsType also returns it
            // cast, so the calls below can be made on it.
            var db = Assert.IsType<LiteDBDatabaseHandler>(GlobalNetworkManager.DatabaseHandler);
            // GetOfflinePlayer must return the same player on each call, while each login token
            // must differ from the last.
            Assert.Equal(db.GetOfflinePlayer().Id, db.GetOfflinePlayer().Id);
            Assert.NotEqual(db.GenerateLoginToken(), db.GenerateLoginToken());

            var player = new PlayerDatabase { username = "tester", password = "pw" };
            // The player is saved first so that its Id can own the character created below.
            db.SavePlayerDatabase(player);
            var characterId = db.GenerateCharacterId();
            var character = new CharacterDatabase { DataName = ExampleData.warrior.name, CharacterId = characterId, CharacterName = "Round" };
            var potion = new CharacterItemDatabase { itemId = db.GenerateItemId(), characterId = characterId, dataName = ExampleData.potion.name, amount = 3 };
            var sword = new CharacterItemDatabase { itemId = db.GenerateItemId(), characterId = characterId, dataName = ExampleData.sword.name, amount = 1, equippedPosition = ItemData.EquipablePosition.Hand1 };
            // Child records are attached to the character before CreatePlayerCharacter, which is
            // expected to store them together with it; the reads below check each kind.
            character.Inventory.SaveRecord(potion);
            character.Equipments.SaveRecord(sword);
            character.SkillLevels.SaveRecord(new CharacterSkillLevelDatabase { characterId = characterId, dataName = ExampleData.powerStrike.name, level = 2 });
            character.HotKeys.SaveRecord(new CharacterHotKeyDatabase { characterId = characterId, keyId = "main_1", activateSkillDataName = ExampleData.powerStrike.name });
            character.Quests.SaveRecord(new CharacterQuestDatabase { characterId = characterId, dataName = ExampleData.goblinHunt.name, currentProgresses = new[] { 1 } });
            // created starts at FAIL, so the assertion passes only if the callback really reports
            // SUCCESS.
            var created = BaseDatabaseHandler.DatabaseResult.FAIL;
            db.CreatePlayerCharacter(player.Id, character, r => created = r);
            Assert.Equal(BaseDatabaseHandler.DatabaseResult.SUCCESS, created);
            db.SavePlayerSelectedCharacter(player.Id, characterId);

            Assert.Equal(player.Id, Get<PlayerDatabase>(r => db.GetPlayerByUsername("tester", r)).Id);
            Assert.Equal(characterId, Get<PlayerDatabase>(r => db.GetPlayer(player.Id, r)).selectedCharacterId);
            Assert.True(Get<bool>(r => db.IsValidUsernameAndPassword("tester", "pw", r)));
            Assert.False(Get<bool>(r => db.IsValidUsernameAndPassword("tester", "wrong", r)));
            Assert.True(Get<bool>(r => db.IsCharacterNameExists("Round", r)));
            Assert.Equal("Round", Get<Dictionary<string, CharacterDatabase>>(r => db.GetCharactersByPlayerId(player.Id, r))[characterId].CharacterName);
            Assert.Equal(3, Get<CharacterItemDatabase>(r => db.GetInventory(potion.Id, r)).amount);
            Assert.Equal(ItemData.EquipablePosition.Hand1, Get<Dictionary<string, CharacterItemDatabase>>(r => db.GetEquipmentsByCharacterId(characterId, r))[sword.Id].equippedPosition);
            Assert.Equal(2, Get<CharacterSkillLevelDatabase>(r => db.GetSkillLevel(characterId, ExampleData.powerStrike.name, r)).level);
            Assert.Equal(ExampleData.powerStrike.name, Get<CharacterHotKeyDatabase>(r => db.GetHotKey(characterId, "main_1", r)).activateSkillDataName);
            Assert.Equal(new[] { 1 }, Get<CharacterQuestDatabase>(r => db.GetQuest(characterId, ExampleData.goblinHunt.name, r)).currentProgresses);

            // After the character and the player are deleted, each lookup must answer null or an
            // empty dictionary rather than throw, including GetCharacter with a null id.
            db.DeleteCharacterDatabase(character);
            db.DeletePlayerDatabase(player);
            Assert.Null(Get<PlayerDatabase>(r => db.GetPlayer(player.Id, r)));
            Assert.Null(Get<PlayerDatabase>(r => db.GetPlayerByUsername("tester", r)));
            Assert.Null(Get<CharacterDatabase>(r => db.GetCharacter(characterId, r)));
            Assert.Null(Get<CharacterDatabase>(r => db.GetCharacter(null, r)));
            Assert.Null(Get<CharacterItemDatabase>(r => db.GetEquipment(sword.Id, r)));
            Assert.Null(Get<CharacterSkillLevelDatabase>(r => db.GetSkillLevel(characterId, ExampleData.powerStrike.name, r)));
            Assert.Null(Get<CharacterQuestDatabase>(r => db.GetQuest(characterId, ExampleData.goblinHunt.name, r)));
            Assert.False(Get<bool>(r => db.IsCharacterNameExists("Round", r)));
            Assert.Empty(Get<Dictionary<string, CharacterDatabase>>(r => db.GetCharactersByPlayerId(player.Id, r)));
            Assert.Empty(Get<Dictionary<string, CharacterItemDatabase>>(r => db.GetInventoryByCharacterId(characterId, r)));
            Assert.Empty(Get<Dictionary<string, CharacterHotKeyDatabase>>(r => db.GetHotKeysByCharacterId(characterId, r)));
            // selected starts at SUCCESS, so only a reported FAIL passes: choosing a deleted
            // character for a deleted player must fail.
            var selected = BaseDatabaseHandler.DatabaseResult.SUCCESS;
            db.SavePlayerSelectedCharacter(player.Id, characterId, r => selected = r);
            Assert.Equal(BaseDatabaseHandler.DatabaseResult.FAIL, selected);
        }

        /// <summary>
        /// Adapts a callback-style call to a return value: call receives a callback that records
        /// the answer, and the assertion fails if call returned without invoking it. For example,
        /// Get&lt;bool&gt;(r =&gt; db.IsCharacterNameExists("Round", r)) returns true when the
        /// handler passes true to r.
        /// </summary>
        static T Get<T>(System.Action<System.Action<T>> call)
        {
            var answered = false;
            var answer = default(T);
            call(r => { answered = true; answer = r; });
            Assert.True(answered);
            return answer;
        }
    }
}
