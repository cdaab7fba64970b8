using System;
using System.IO;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiplayerRPG.Tests
{
    /// <summary>
    /// Builds the example's scene in a fresh world and drives its frame loop, as the program does.
    /// </summary>
    public static class TestWorld
    {
        public static string NewDataFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "rpgtests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The mode of the example player's mix controller, which Start sets to the keys.</summary>
        public static PlayerMixInputController.ControllerMode ExampleControllerMode { get; private set; }

        /// <summary>A new world on the given data folder (a new one when null): the program started again.</summary>
        public static GlobalNetworkManager Start(HostType hostType, string dataFolder = null, bool mysql = false, params string[] commandLine)
        {
            EngineLoop.Reset();
            Application.persistentDataPath = dataFolder ?? NewDataFolder();
            EngineLoop.commandLineArgs = commandLine;
            ExampleScene.hostType = hostType;
            ExampleScene.databaseHandlerFactory = mysql ? ExampleScene.MySQLHandler : null;
            var global = ExampleScene.Build();
            // The example's player mixes clicks and keys (BOTH), where the action keys act only while a move key is held;
            // the tests press them standing, so they play by the keys unless a test sets another mode.
            var mix = GlobalNetworkManager.Config.playerCharacterHandlerPrototype.GetComponent<PlayerMixInputController>();
            ExampleControllerMode = mix.controllerMode;
            mix.controllerMode = PlayerMixInputController.ControllerMode.KEY_INPUT;
            Run(2);
            return global;
        }

        public static void Run(int frames)
        {
            EngineLoop.Run(frames);
        }

        public static void Until(Func<bool> condition, int maxFrames = 2000)
        {
            Assert.True(EngineLoop.RunUntil(condition, maxFrames), "condition not reached in " + maxFrames + " frames");
        }

        public static void Seconds(float seconds)
        {
            EngineLoop.Run((int)Math.Ceiling(seconds / EngineLoop.frameTime));
        }

        /// <summary>A key held for one frame, then released, with a few frames for what it opens.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            Run(1);
            Input.SetKey(key, false);
            Run(3);
        }

        public static UILobbyController Lobby { get { return UILobbyController.Singleton; } }

        /// <summary>Multiplayer host: the lobby's Host button, a character created with the given class, Start game.</summary>
        public static PlayerCharacterHandler EnterMultiplayer(string characterName = "Hero", CharacterData characterClass = null)
        {
            Lobby.lobbyStartScene.OnHostButtonClick();
            Until(() => Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            CreateCharacter(characterName, characterClass);
            Lobby.StartGame();
            Until(() => PlayerCharacterHandler.Me != null && GlobalNetworkManager.State == GameState.Play);
            Run(5);
            return PlayerCharacterHandler.Me;
        }

        /// <summary>
        /// A second player of the same process: a character made in the lobby joins the game server through a second
        /// client connection, as a joining program's GameNetworkManager would send it.
        /// </summary>
        public static PlayerCharacterHandler JoinSecondPlayer(string characterName, CharacterData characterClass = null)
        {
            var me = PlayerCharacterHandler.Me;
            var known = new System.Collections.Generic.HashSet<PlayerCharacterHandler>(GameNetworkManager.Singleton.RegisteredCharacterHandlers.Values);
            var create = Lobby.characterCreateScene;
            create.LoadCharacters();
            var selection = characterClass == null ? create.SelectableCharacters[0] : create.SelectableCharacters.Find(s => s.characterDatabase.DataName == characterClass.name);
            var character = selection.characterDatabase.Clone();
            character.CharacterId = GlobalNetworkManager.DatabaseHandler.GenerateCharacterId();
            character.CharacterName = characterName;
            character.CurrentHp = character.StatusCalculation.MaxHp;
            character.CurrentMana = character.StatusCalculation.MaxMana;
            var client = new UnityEngine.Networking.NetworkClient();
            // This process's managers are the first player's: the second client only takes the game server's messages.
            client.RegisterHandler(MsgCharacterAddedToGameFromServer.MsgId, (msg) => { });
            client.RegisterHandler(MsgServerTimeFromServer.MsgId, (msg) => { });
            client.Connect("localhost", ExampleScene.GamePort);
            Until(() => client.isConnected);
            UnityEngine.Networking.ClientScene.AddPlayer(client.connection, 0, new MsgCharacterJoinFromClient { jsonCharacter = CharacterDatabase.ToJson(character) });
            PlayerCharacterHandler second = null;
            Until(() => (second = System.Linq.Enumerable.FirstOrDefault(GameNetworkManager.Singleton.RegisteredCharacterHandlers.Values, h => !known.Contains(h))) != null);
            Run(5);
            Assert.Same(me, PlayerCharacterHandler.Me);
            return second;
        }

        public static MonsterHandler[] Goblins()
        {
            return UnityEngine.Object.FindObjectsOfType<MonsterHandler>();
        }

        /// <summary>
        /// Puts the player 3 m west of a goblin and the other goblin behind the player (out of its swing), then walks the
        /// player into the goblin's reach.
        /// </summary>
        public static MonsterHandler FaceAGoblin(PlayerCharacterHandler me)
        {
            var goblins = Goblins();
            var position = goblins[0].transform.position;
            me.Teleport(position + new Vector3(-3f, 0f, 0f));
            goblins[1].Teleport(position + new Vector3(-5f, 0f, 0f));
            WalkInReach(me, goblins[0]);
            return goblins[0];
        }

        /// <summary>Walks the player by the keys, steering at the target, until it is in reach and faces it.</summary>
        public static void WalkInReach(PlayerCharacterHandler me, GameEntity target)
        {
            Until(() =>
            {
                var direction = target.transform.position - me.transform.position;
                Input.SetAxis("Horizontal", direction.x);
                Input.SetAxis("Vertical", direction.z);
                return me.ClosestDistanceToBounds(target) <= me.AttackDistance && Vector3.Dot(me.transform.forward, direction.normalized) > 0.9f;
            });
            Input.SetAxis("Horizontal", 0f);
            Input.SetAxis("Vertical", 0f);
        }

        public static void CreateCharacter(string characterName, CharacterData characterClass = null)
        {
            Lobby.characterListScene.OnCreateCharacterClick();
            Until(() => Lobby.sceneState == UILobbyController.SceneState.CharacterCreate);
            var create = Lobby.characterCreateScene;
            if (characterClass != null)
                create.SelectableCharacters.Find(s => s.characterDatabase.DataName == characterClass.name).OnSelectClick();
            create.inputCharacterName.text = characterName;
            create.OnConfirmCreateCharacterClick();
            Until(() => Lobby.sceneState == UILobbyController.SceneState.CharacterList);
        }
    }
}
