/*
 * Client request 50 to delete a character, carrying the player id, login token and the id of the
 * character to remove.
 */
using UnityEngine.Networking;

public class MsgCharacterDeleteFromClient : MessageBase
{
    public const short MsgId = 50;
    public string playerId = string.Empty;
    public string loginToken = string.Empty;
    public string characterId = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(playerId);
        writer.Write(loginToken);
        writer.Write(characterId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        playerId = reader.ReadString();
        loginToken = reader.ReadString();
        characterId = reader.ReadString();
    }
}
