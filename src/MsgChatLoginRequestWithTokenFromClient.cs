/*
 * Client request 64 to log into chat with a token. userId and name default to empty strings, while
 * playerId and loginToken start as null.
 */
using UnityEngine.Networking;

public class MsgChatLoginRequestWithTokenFromClient : MessageBase
{
    public const short MsgId = 64;
    public string userId = string.Empty;
    public string name = string.Empty;
    public string playerId;
    public string loginToken;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(userId);
        writer.Write(name);
        writer.Write(playerId);
        writer.Write(loginToken);
    }

    public override void Deserialize(NetworkReader reader)
    {
        userId = reader.ReadString();
        name = reader.ReadString();
        playerId = reader.ReadString();
        loginToken = reader.ReadString();
    }
}
