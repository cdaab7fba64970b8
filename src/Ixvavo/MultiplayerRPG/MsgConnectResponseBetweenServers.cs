/*
 * Reply to a server handshake saying whether registration succeeded. It is signed with an
 * HMAC-SHA256 over ticks and isSuccess, using the same serverSecret as the request, and the
 * receiver verifies it by recomputing the token.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class MsgConnectResponseBetweenServers : MessageBase
    {
        public const short IAPToAnyMsgId = 66;
        public const short LoginToAnyMsgId = 63;
        public long ticks;
        public bool isSuccess;
        public string generatedToken;

        public void Init(bool isSuccess)
        {
            this.ticks = DateTime.UtcNow.Ticks;
            this.isSuccess = isSuccess;
            this.generatedToken = GenerateToken(this);
        }

        public static string GenerateToken(MsgConnectResponseBetweenServers msg)
        {
            string secret = GlobalNetworkManager.Singleton.serverSecret ?? string.Empty;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                // Example: ticks 638000000000000000 with success signs "638000000000000000_True",
                // since a bool formats as True or False.
                string data = msg.ticks + "_" + msg.isSuccess;
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// The field order here must match Deserialize.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt64((ulong)ticks);
            writer.Write(isSuccess);
            writer.Write(generatedToken);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ticks = (long)reader.ReadPackedUInt64();
            isSuccess = reader.ReadBoolean();
            generatedToken = reader.ReadString();
        }
    }
}
