namespace Calnerex.ChatSystem
{
    /// <summary>
    /// A chat channel; its key with a sender's name addresses that sender on the channel.
    /// </summary>
    [System.Serializable]
    public class ChatChannelData
    {
        public string channelId = "global";
        public string channelKey = "@";

        public string GetChannelKeyMessage(ChatMessage chatMessage)
        {
            return channelKey + chatMessage.sender + " ";
        }
    }
}
