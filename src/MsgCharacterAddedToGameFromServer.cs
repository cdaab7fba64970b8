/*
 * Message 58 carries a player id, login token, character id and character name. Serialize and
 * Deserialize read and write these four strings in the same order.
 */
using UnityEngine.Networking;

public class MsgCharacterAddedToGameFromServer : MessageBase
{
    public const short MsgId = 58;
    public string playerId;
    public string loginToken;
    public string characterId;
    public string characterName;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(playerId);
        writer.Write(loginToken);
        writer.Write(characterId);
        writer.Write(characterName);
    }

    public override void Deserialize(NetworkReader reader)
    {
        playerId = reader.ReadString();
        loginToken = reader.ReadString();
        characterId = reader.ReadString();
        characterName = reader.ReadString();
    }
}
