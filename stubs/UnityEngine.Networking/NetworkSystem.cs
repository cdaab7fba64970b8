// Stand-in for the Unity engine's networking layer (UNET): the system messages and the matchmaker namespace.
namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase
    {
    }

    public class ErrorMessage : MessageBase
    {
        public int errorCode;
    }

    internal class AddPlayerMessage : MessageBase
    {
        public short playerControllerId;
        public byte[] msgData;
    }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
    }
}
