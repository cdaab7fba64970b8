using UnityEngine.Networking;

namespace Ixvavo.UnityIAP
{
    /// <summary>
    /// The ids of the products on sale; the client finds them in its own IAPManager.
    /// </summary>
    public class MsgResponseProductsFromServer : MessageBase
    {
        public string[] productIds = new string[0];

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(productIds.Length);
            foreach (var productId in productIds)
                writer.Write(productId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            productIds = new string[reader.ReadInt32()];
            for (var i = 0; i < productIds.Length; ++i)
                productIds[i] = reader.ReadString();
        }
    }
}
