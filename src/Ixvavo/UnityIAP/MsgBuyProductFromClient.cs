using UnityEngine.Networking;

namespace Ixvavo.UnityIAP
{
    /// <summary>
    /// A paid purchase sent by a game server: the character (userId), the product, its store id, the store's receipt
    /// and transaction id, and the game server's one-use key for the reply.
    /// </summary>
    public class MsgBuyProductFromClient : MessageBase
    {
        public string userId = string.Empty;
        public string productId = string.Empty;
        public IAPPlatform platform;
        public string storeId = string.Empty;
        public string receipt = string.Empty;
        public string transactionId = string.Empty;
        public string gameSecretKey = string.Empty;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(userId);
            writer.Write(productId);
            writer.Write((int)platform);
            writer.Write(storeId);
            writer.Write(receipt);
            writer.Write(transactionId);
            writer.Write(gameSecretKey);
        }

        public override void Deserialize(NetworkReader reader)
        {
            userId = reader.ReadString();
            productId = reader.ReadString();
            platform = (IAPPlatform)reader.ReadInt32();
            storeId = reader.ReadString();
            receipt = reader.ReadString();
            transactionId = reader.ReadString();
            gameSecretKey = reader.ReadString();
        }
    }
}
