/*
 * Wraps a single character string for sending over Unity networking, written by Serialize and
 * restored by Deserialize.
 */
using UnityEngine.Networking;

public class MsgCharacterJoinFromClient : MessageBase
{
    public const short MsgId = 52;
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
