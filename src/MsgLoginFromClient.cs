/*
 * Client login request 48 with username and password, both defaulting to empty strings.
 */
using UnityEngine.Networking;

public class MsgLoginFromClient : MessageBase
{
    public const short MsgId = 48;
    public string username = string.Empty;
    public string password = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(username);
        writer.Write(password);
    }

    public override void Deserialize(NetworkReader reader)
    {
        username = reader.ReadString();
        password = reader.ReadString();
    }
}
