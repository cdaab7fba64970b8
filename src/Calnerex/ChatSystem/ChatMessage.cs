/*
 * One received chat line with its channel, sender, text and receive time; GetMessage formats it as
 * "sender: message".
 */
namespace Calnerex.ChatSystem
{
    public class ChatMessage
    {
        public ChatChannelData channelData;
        public string sender;
        public string message;
        public float receiveTime;

        public string GetMessage()
        {
            return sender + ": " + message;
        }
    }
}
