/*
 * Server reply 55 carrying the created character as a single JSON string.
 */
using UnityEngine.Networking;

public class MsgCharacterCreateFromServer : MessageBase
{
    public const short MsgId = 55;
    public string jsonCharacter = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(jsonCharacter);
    }

    public override void Deserialize(NetworkReader reader)
    {
        jsonCharacter = reader.ReadString();
    }
}
