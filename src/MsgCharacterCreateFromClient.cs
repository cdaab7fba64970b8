/*
 * Client request 49 to create a character, carrying the login credentials, the character's data
 * name and a display name. All fields default to empty strings rather than null.
 */
using UnityEngine.Networking;

public class MsgCharacterCreateFromClient : MessageBase
{
    public const short MsgId = 49;
    public string playerId = string.Empty;
    public string loginToken = string.Empty;
    public string dataName = string.Empty;
    public string name = string.Empty;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(playerId);
        writer.Write(loginToken);
        writer.Write(dataName);
        writer.Write(name);
    }

    public override void Deserialize(NetworkReader reader)
    {
        playerId = reader.ReadString();
        loginToken = reader.ReadString();
        dataName = reader.ReadString();
        name = reader.ReadString();
    }
}
