/*
 * Holds the plain delegate fields that network manager code raises for server and client
 * lifecycle, connection, game state and error events. Listeners subscribe by adding to the public
 * fields. Each Raise method first checks for subscribers, because invoking a null delegate throws.
 * GameNetworkManagerEvents builds on this class with scene-change events.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class GenericNetworkManagerEvents
    {
        public delegate void GenericEvent();
        public delegate void GameStateEvent(GameState gameState);
        public delegate void ClientErrorEvent(MsgErrorFromServer message);

        public GenericEvent onStartServer;
        public GenericEvent onStartClient;
        public GenericEvent onStopServer;
        public GenericEvent onStopClient;
        public GenericEvent onClientConnect;
        public GenericEvent onServerConnect;
        public GenericEvent onClientDisconnect;
        public GenericEvent onServerDisconnect;
        public GameStateEvent onGameStateChanged;
        /// <summary>
        /// GameNetworkManagerMessage.OnClientError raises this with the received
        /// MsgErrorFromServer; when the error causes a disconnect, StopHost has already been
        /// called.
        /// </summary>
        public ClientErrorEvent onClientError;

        /// <summary>
        /// An exception from one subscriber stops the subscribers after it from running, as with
        /// any multicast delegate call; every Raise method here behaves the same way.
        /// </summary>
        public void RaiseOnStartServer()
        {
            if (onStartServer != null)
                onStartServer();
        }

        public void RaiseOnStartClient()
        {
            if (onStartClient != null)
                onStartClient();
        }

        public void RaiseOnStopServer()
        {
            if (onStopServer != null)
                onStopServer();
        }

        public void RaiseOnStopClient()
        {
            if (onStopClient != null)
                onStopClient();
        }

        public void RaiseOnClientConnect()
        {
            if (onClientConnect != null)
                onClientConnect();
        }

        public void RaiseOnServerConnect()
        {
            if (onServerConnect != null)
                onServerConnect();
        }

        public void RaiseOnClientDisconnect()
        {
            if (onClientDisconnect != null)
                onClientDisconnect();
        }

        public void RaiseOnServerDisconnect()
        {
            if (onServerDisconnect != null)
                onServerDisconnect();
        }

        public void RaiseOnGameStateChanged(GameState gameState)
        {
            if (onGameStateChanged != null)
                onGameStateChanged(gameState);
        }

        public void RaiseOnClientError(MsgErrorFromServer message)
        {
            if (onClientError != null)
                onClientError(message);
        }
    }
}
