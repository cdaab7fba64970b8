/*
 * Server message 54 carrying the player's data as one JSON string.
 */
using UnityEngine.Networking;

public class MsgPlayerReceiveFromServer : MessageBase
{
    public const short MsgId = 54;
    public string jsonPlayerData;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(jsonPlayerData);
    }

    public override void Deserialize(NetworkReader reader)
    {
        jsonPlayerData = reader.ReadString();
    }
}
