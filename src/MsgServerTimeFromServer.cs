/*
 * Server message 59 carrying a time value as a single-precision float.
 */
using UnityEngine.Networking;

public class MsgServerTimeFromServer : MessageBase
{
    public const short MsgId = 59;
    public float time;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(time);
    }

    public override void Deserialize(NetworkReader reader)
    {
        time = reader.ReadSingle();
    }
}
