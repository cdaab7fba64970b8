/*
 * Sends a player id, login token and character id as three strings over Unity networking.
 */
using UnityEngine.Networking;

public class MsgCharacterSelectFromClient : MessageBase
{
    public const short MsgId = 51;
    public string playerId = string.Empty;
    public string loginToken = string.Empty;
    public string characterId = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(playerId);
        writer.Write(loginToken);
        writer.Write(characterId);
    }

    /// <summary>
    /// Reads in the exact order Serialize writes; reordering one side would swap fields.
    /// </summary>
    public override void Deserialize(NetworkReader reader)
    {
        playerId = reader.ReadString();
        loginToken = reader.ReadString();
        characterId = reader.ReadString();
    }
}
