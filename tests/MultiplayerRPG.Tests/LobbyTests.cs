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
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.CreateCharacter("Alpha", ExampleData.warrior);
            TestWorld.CreateCharacter("Beta", ExampleData.mage);
            var list = lobby.characterListScene;
            Assert.Equal(2, list.SelectableCharacters.Count);
            Assert.NotNull(list.selectedCharacter.actor);
            list.SelectCharacter(list.SelectableCharacters.Values.First(s => s.characterDatabase.CharacterName == "Alpha"));
            list.OnConfirmDeleteCharacterClick();
            TestWorld.Run(2);
            Assert.Equal(new[] { "Beta" }, list.SelectableCharacters.Values.Select(s => s.characterDatabase.CharacterName));

            TestWorld.Start(HostType.Multiplayer, folder);
            lobby = TestWorld.Lobby;
            lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            var names = lobby.characterListScene.SelectableCharacters.Values.Select(s => s.characterDatabase.CharacterName).ToArray();
            Assert.Equal(new[] { "Beta" }, names);
            Assert.Equal(ExampleData.mage.name, lobby.characterListScene.SelectableCharacters.Values.First().characterDatabase.DataName);

            lobby.StartGame();
            TestWorld.Until(() => GameNetworkManager.Singleton.CurrentSceneName == ExampleScene.MapScene);
        }
    }
}
