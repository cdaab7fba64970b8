/*
 * Reads the command line into settings, builds the example scene, then steps the engine loop once
 * per frame until Ctrl+C is pressed. After each step it checks five conditions, such as the login
 * server accepting the chat server's link or the game server finishing the map load, and logs each
 * one the first time it turns true. Once the loop ends it stops the host and runs one final engine
 * step before exiting with 0.
 */
using System;
using System.Threading;
using Ixvavo.MultiplayerRPG;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: builds the start scene as Unity would load it and runs the frame loop until stopped. Options:
    /// -batchmode (the dedicated server), --mmo (MMO host type), --mysql (the MariaDB handler), --data DIR (data folder).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // --data needs a value after it; a trailing --data with nothing following it is
            // ignored.
            var dataIndex = Array.IndexOf(args, "--data");
            if (dataIndex >= 0 && dataIndex + 1 < args.Length)
                Application.persistentDataPath = args[dataIndex + 1];
            if (Array.IndexOf(args, "--mmo") >= 0)
                ExampleScene.hostType = HostType.MMO;
            if (Array.IndexOf(args, "--mysql") >= 0)
                ExampleScene.databaseHandlerFactory = ExampleScene.MySQLHandler;
            EngineLoop.commandLineArgs = args;
            var running = true;
            // Setting Cancel keeps the process alive on Ctrl+C, so the loop ends on its own and
            // the shutdown after it still runs.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; running = false; };
            ExampleScene.Build();
            // One flag for each Report index 0 to 4, each holding the state seen on the last
            // frame.
            var reported = new bool[5];
            while (running)
            {
                EngineLoop.Step();
                Report(reported, 0, LoginNetworkManager.Singleton.IsSetChatConnectionConfig, "Login server accepted the chat server's link");
                Report(reported, 1, LoginNetworkManager.Singleton.IsSetIAPConnectionConfig, "Login server accepted the IAP server's link");
                Report(reported, 2, LoginNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene), "Login server accepted the game server's link for " + ExampleScene.MapScene);
                Report(reported, 3, IAPNetworkManager.Singleton.GameServers.ContainsScene(ExampleScene.MapScene), "IAP server accepted the game server's link for " + ExampleScene.MapScene);
                Report(reported, 4, GameNetworkManager.Singleton.isMapSceneReady, "Game server loaded the map " + ExampleScene.MapScene);
                // frameTime is in seconds, and the sleep comes after the step, so a frame lasts
                // the step's time plus frameTime.
                Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.frameTime));
            }
            GlobalNetworkManager.Singleton.StopHost();
            EngineLoop.Step();
            return 0;
        }

        /// <summary>
        /// Logs only on a rising edge: the state is true and the stored flag is false. The state is
        /// stored every frame, so a condition that drops and comes back logs again.
        /// </summary>
        static void Report(bool[] reported, int index, bool state, string message)
        {
            if (state && !reported[index])
                Debug.Log(message);
            reported[index] = state;
        }
    }
}
