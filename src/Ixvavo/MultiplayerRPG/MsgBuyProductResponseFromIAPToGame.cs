/*
 * Carries a purchase outcome from the IAP server to a game server. On failure only fail is set.
 */
using UnityEngine.Networking;
using Ixvavo.UnityIAP;

namespace Ixvavo.MultiplayerRPG
{
    public class MsgBuyProductResponseFromIAPToGame : MessageBase
    {
        public const short MsgId = 67;
        public IAPNetworkManagerMessage.ServerBuyProductFail fail;
        public string characterId;
        public string secretKey;
        public int money;
        public ItemAmountByDataName[] items;
    }
}
