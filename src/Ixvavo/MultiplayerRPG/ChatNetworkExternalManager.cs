/*
 * Registers the chat server with the login server: once the login client connects, it sends a
 * between-servers connect request that carries the chat manager's machine address and port.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class ChatNetworkExternalManager : NetworkExternalManager<ChatNetworkManager>
    {
        public ChatNetworkExternalManager(ChatNetworkManager networkManager) : base(networkManager)
        {
        }

        protected override void OnLoginClientConnectCallback(NetworkMessage netMsg)
        {
            // The connection borrows the login manager's maxDelay setting.
            netMsg.conn.SetMaxDelay(LoginNetworkManager.Singleton.maxDelay);
            MsgConnectRequestBetweenServers m = new MsgConnectRequestBetweenServers();
            // The first Init argument is left empty; the address and port come from the owning
            // chat network manager.
            m.Init(string.Empty, networkManager.machineNetworkAddress, networkManager.networkPort);
            loginNetworkClient.connection.Send(MsgConnectRequestBetweenServers.ChatToLoginMsgId, m);
        }
    }
}
