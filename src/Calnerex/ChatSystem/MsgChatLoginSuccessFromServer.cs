/*
 * Carries a user id and a display name in a UNet message, written and read as two strings in a
 * fixed order.
 */
using UnityEngine.Networking;

namespace Calnerex.ChatSystem
{
    public class MsgChatLoginSuccessFromServer : MessageBase
    {
        public const short MsgId = 151;

        public string userId = string.Empty;
        public string name = string.Empty;

        public MsgChatLoginSuccessFromServer() { }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(userId);
            writer.Write(name);
        }

        /// <summary>
        /// Must read in the same order Serialize writes, or the name would land in userId.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            userId = reader.ReadString();
            name = reader.ReadString();
        }
    }
}
