using UnityEngine.Networking;

namespace Calnerex.ChatSystem
{
    /// <summary>
    /// A chat line: MessageTypes.ClientChat from a client (no sender), MessageTypes.ServerChat from the server.
    /// </summary>
    public class MsgChat : MessageBase
    {
        public string channelId = string.Empty;
        public string sender = string.Empty;
        public string message = string.Empty;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(channelId);
            writer.Write(sender);
            writer.Write(message);
        }

        public override void Deserialize(NetworkReader reader)
        {
            channelId = reader.ReadString();
            sender = reader.ReadString();
            message = reader.ReadString();
        }
    }
}
