/*
 * Server reply 56 naming the deleted character's id.
 */
using UnityEngine.Networking;

public class MsgCharacterDeleteFromServer : MessageBase
{
    public const short MsgId = 56;
    public string characterId = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(characterId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        characterId = reader.ReadString();
    }
}
