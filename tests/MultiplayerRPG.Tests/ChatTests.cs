/*
 * Two chat tests run through TestWorld. In the multiplayer test a second player's chat client and
 * window are built in the same process. A message typed with simulated Enter presses must reach
 * both ChatManagers and both windows; the test then switches channel and disconnects the second
 * client. The MMO test checks that chat login is refused for a wrong token or for another
 * account's character. It also checks that the accepted name comes from the character, not from
 * the name sent. PressEnter supplies the key edges, and ChatClient opens a second connection to
 * the chat port.
 */
using System.Collections.Generic;
using System.Linq;
using Calnerex.ChatSystem;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class ChatTests
    {
        [Fact]
        public void AMessageTypedByOnePlayerShowsInBothWindowsWithItsSender()
        {
            TestWorld.Start(HostType.Multiplayer);
            TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            // The host's login has to finish before typing, or the message would carry no sender
            // name.
            TestWorld.Until(() => ChatManager.Singleton.UserName == "Hero");
            var otherChat = ChatClient(other);
            TestWorld.Until(() => otherChat.UserName == "Other");
            var window = UIInGameController.Singleton.chatController;
            // The second player's window, in this process: its player presses no key here.
            var otherWindow = Object.Instantiate(window);
            otherWindow.enterKeys = new KeyCode[0];
            var received = new List<ChatManager>();
            // The handler records which manager got each message, so a count of 2 means one
            // delivery to each client, not two to one.
            System.Action<ChatManager, ChatMessage> onReceive = (manager, message) => received.Add(manager);
            ChatManager.onReceiveMessage += onReceive;

            // The first Enter focuses the input field. The second sends an empty field, and the
            // five frames with nothing received show that an empty line is not sent.
            PressEnter();
            Assert.True(window.IsMessageInputSelect());
            PressEnter();
            TestWorld.Run(5);
            Assert.Empty(received);

            PressEnter();
            window.messageInputField.text = "hello";
            // This Enter sends "hello" from the focused field, and the field is emptied afterwards
            // (asserted below).
            PressEnter();
            TestWorld.Until(() => received.Count == 2);
            ChatManager.onReceiveMessage -= onReceive;
            Assert.Equal("", window.messageInputField.text);
            foreach (var chatManager in new[] { ChatManager.Singleton, otherChat })
                Assert.Equal("Hero: hello", Assert.Single(chatManager.Messages).GetMessage());
            TestWorld.Run(2);
            // Both clients live in this one process, so each window shows the line once for each client's ChatManager.
            foreach (var shown in new[] { window, otherWindow })
            {
                // Each window lists the host manager's copy first, then the second client's copy.
                Assert.Equal(new[] { ChatManager.Singleton.Messages[0], otherChat.Messages[0] }, shown.Messages.Select(m => m.chatMessage));
                Assert.All(shown.Messages, m => Assert.Equal("Hero: hello", m.labelMessage.text));
            }
            // Messages[1] is the line delivered through the second client. Clicking its sender
            // fills the input with "@", the sender's name and a trailing space.
            otherWindow.Messages[1].OnSenderClick();
            Assert.Equal("@Hero ", otherWindow.messageInputField.text);
            // Another channel rebuilds the window from the stored history.
            window.channelId = "party";
            TestWorld.Run(1);
            // After the rebuild only the host manager's stored message is left, so the window
            // drops from two entries to one.
            Assert.Same(ChatManager.Singleton.Messages[0], Assert.Single(window.Messages).chatMessage);

            // The server-side manager keeps one user per logged-in client. Disconnecting the
            // second client must bring the count back to 1.
            Assert.Equal(2, ChatNetworkManager.Singleton.chatManager.Users.Count);
            otherChat.client.Disconnect();
            TestWorld.Until(() => ChatNetworkManager.Singleton.chatManager.Users.Count == 1);
        }

        [Fact]
        public void MmoChatLoginNeedsTheLoginTokenAndTheOwnCharacter()
        {
            TestWorld.Start(HostType.MMO);
            // The first character belongs to the account "other". Going back to the lobby and
            // logging in as "chatter" makes PlayerDatabase.me a different account from that
            // character's owner.
            var othersCharacter = MmoCharacter("other", "Stranger");
            TestWorld.Lobby.OnBackClick();
            TestWorld.Run(5);
            var character = MmoCharacter("chatter", "Talker");
            var player = PlayerDatabase.me;
            var chat = ChatNetworkManager.Singleton;
            var users = chat.chatManager.Users;

            // A wrong token leaves the server's user table empty after 20 frames.
            chat.LoginToChatServer(player.playerId, "wrong-token", character.CharacterId, "Talker");
            TestWorld.Run(20);
            Assert.Empty(users);
            // The right token paired with another account's character is refused the same way.
            chat.LoginToChatServer(player.playerId, player.loginToken, othersCharacter.CharacterId, "Talker");
            TestWorld.Run(20);
            Assert.Empty(users);
            // The name argument differs from the character's name. The single accepted user still
            // reads "Talker", so the server takes the name from the character.
            chat.LoginToChatServer(player.playerId, player.loginToken, character.CharacterId, "Someone else");
            TestWorld.Until(() => ChatManager.Singleton.UserName == "Talker");
            Assert.Equal("Talker", Assert.Single(users).Value);
        }

        /// <summary>Logs in through the lobby (the account made on first login) and creates a character.</summary>
        static CharacterDatabase MmoCharacter(string username, string characterName)
        {
            var lobby = TestWorld.Lobby;
            // On first login with a new username the lobby creates the account, and the password
            // is the same for every account made here.
            lobby.lobbyStartScene.inputUsername.text = username;
            lobby.lobbyStartScene.inputPassword.text = "secret";
            lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.CreateCharacter(characterName, ExampleData.warrior);
            // The character is found by name among the list's entries; First throws if the
            // character is missing.
            return lobby.characterListScene.SelectableCharacters.Values.First(s => s.characterDatabase.CharacterName == characterName).characterDatabase;
        }

        /// <summary>
        /// The key is held for one frame and released for one, so each call gives exactly one press
        /// and one release.
        /// </summary>
        static void PressEnter()
        {
            Input.SetKey(KeyCode.Return, true);
            TestWorld.Run(1);
            Input.SetKey(KeyCode.Return, false);
            TestWorld.Run(1);
        }

        /// <summary>The second player's chat client: its own ChatManager, logged in as the program's client does.</summary>
        static ChatManager ChatClient(PlayerCharacterHandler player)
        {
            var holder = new GameObject("OtherChatClient");
            // Unity runs no Awake, Start or Update for a component on an inactive object. This
            // manager therefore acts only through the handlers registered below.
            holder.SetActive(false);
            var chatManager = holder.AddComponent<ChatManager>();
            var client = new NetworkClient();
            // Handlers are registered before Connect, so no reply that arrives early is missed.
            client.RegisterHandler(MessageTypes.ServerChat, chatManager.OnClientChatReceive);
            client.RegisterHandler(MsgChatLoginSuccessFromServer.MsgId, chatManager.OnClientLoginSuccess);
            client.Connect("localhost", ExampleScene.ChatPort);
            TestWorld.Until(() => client.isConnected);
            chatManager.client = client;
            // Player id and token are sent empty. In this multiplayer setup the login still
            // succeeds, as the wait on UserName "Other" in the test shows.
            client.connection.Send(MsgChatLoginRequestWithTokenFromClient.MsgId, new MsgChatLoginRequestWithTokenFromClient { playerId = "", loginToken = "", userId = player.CharacterId, name = player.Status.CharacterName });
            return chatManager;
        }
    }
}
