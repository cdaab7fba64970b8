/*
 * Writes and reads nothing; its message id alone asks the server for the product list.
 */
using UnityEngine.Networking;

namespace Ixvavo.UnityIAP
{
    public class MsgRequestProductsFromClient : MessageBase
    {
        public override void Serialize(NetworkWriter writer)
        {
        }

        public override void Deserialize(NetworkReader reader)
        {
        }
    }
}
