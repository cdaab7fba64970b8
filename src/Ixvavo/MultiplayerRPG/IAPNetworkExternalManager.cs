/*
 * Once the IAP server's link to the login server connects, it applies the login manager's max
 * delay and introduces itself with its own address and port.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class IAPNetworkExternalManager : NetworkExternalManager<IAPNetworkManager>
    {
        public IAPNetworkExternalManager(IAPNetworkManager networkManager) : base(networkManager) { }

        protected override void OnLoginClientConnectCallback(NetworkMessage netMsg)
        {
            // Set max delay for connection
            netMsg.conn.SetMaxDelay(LoginNetworkManager.Singleton.maxDelay);
            // Send connect request to server
            MsgConnectRequestBetweenServers msg = new MsgConnectRequestBetweenServers();
            // The first argument is empty; the next two are the IAP server's own address and port.
            msg.Init(string.Empty, networkManager.machineNetworkAddress, networkManager.networkPort);
            loginNetworkClient.connection.Send(MsgConnectRequestBetweenServers.IAPToLoginMsgId, msg);
        }
    }
}
