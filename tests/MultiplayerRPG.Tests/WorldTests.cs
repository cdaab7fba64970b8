using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class WorldTests
    {
        [Fact]
        public void MultiplayerHostEntersTheWorld()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            Assert.Equal(GameState.Play, GlobalNetworkManager.State);
            Assert.Equal("Hero", me.Status.CharacterName);
            Assert.True(me.isLocalPlayer);
            Assert.NotNull(me.InputController);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            Assert.Equal("Other", other.Status.CharacterName);
            Assert.False(other.isLocalPlayer);
        }
    }
}
