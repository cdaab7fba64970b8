/// <summary>
/// Chat message ids that no message class carries; the other ids stand in MessageId and in the
/// messages' MsgId constants.
/// </summary>
public static class MessageTypes
{
    public const short ClientChat = 152;
    public const short ServerChat = 153;
}
