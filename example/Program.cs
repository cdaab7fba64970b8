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
            var dataIndex = Array.IndexOf(args, "--data");
            if (dataIndex >= 0 && dataIndex + 1 < args.Length)
                Application.persistentDataPath = args[dataIndex + 1];
            if (Array.IndexOf(args, "--mmo") >= 0)
                ExampleScene.hostType = HostType.MMO;
            if (Array.IndexOf(args, "--mysql") >= 0)
                ExampleScene.databaseHandlerFactory = ExampleScene.MySQLHandler;
            EngineLoop.commandLineArgs = args;
            var running = true;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; running = false; };
            ExampleScene.Build();
            while (running)
            {
                EngineLoop.Step();
                Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.frameTime));
            }
            GlobalNetworkManager.Singleton.StopHost();
            EngineLoop.Step();
            return 0;
        }
    }
}
