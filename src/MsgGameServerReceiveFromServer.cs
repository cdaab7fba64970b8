/*
 * Message 57 tells a game server its scene name and the addresses and ports of the chat, IAP and
 * game servers.
 */
using UnityEngine.Networking;

public class MsgGameServerReceiveFromServer : MessageBase
{
    public const short MsgId = 57;
    public string sceneName;
    public string chatNetworkAddress;
    public int chatNetworkPort;
    public string iapNetworkAddress;
    public int iapNetworkPort;
    public string gameNetworkAddress;
    public int gameNetworkPort;

    /// <summary>
    /// Each address is followed by its port, written as a packed uint. Deserialize must read the
    /// same three pairs in this order.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(sceneName);

        writer.Write(chatNetworkAddress);
        writer.WritePackedUInt32((uint)chatNetworkPort);

        writer.Write(iapNetworkAddress);
        writer.WritePackedUInt32((uint)iapNetworkPort);

        writer.Write(gameNetworkAddress);
        writer.WritePackedUInt32((uint)gameNetworkPort);
    }

    public override void Deserialize(NetworkReader reader)
    {
        sceneName = reader.ReadString();

        chatNetworkAddress = reader.ReadString();
        chatNetworkPort = (int)reader.ReadPackedUInt32();

        iapNetworkAddress = reader.ReadString();
        iapNetworkPort = (int)reader.ReadPackedUInt32();

        gameNetworkAddress = reader.ReadString();
        gameNetworkPort = (int)reader.ReadPackedUInt32();
    }
}
