/*
 * Handshake message a server sends to the login or IAP server to announce its scene, address and
 * port. Init fills the fields and then signs them with an HMAC-SHA256 keyed by
 * GlobalNetworkManager.Singleton.serverSecret. The receiver deserializes the message, runs
 * GenerateToken on the fields it received and compares the result with generatedToken. Serialize
 * and Deserialize must keep the same field order.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class MsgConnectRequestBetweenServers : MessageBase
    {
        public const short GameToLoginMsgId = 60;
        public const short GameToIAPMsgId = 65;
        public const short ChatToLoginMsgId = 61;
        public const short IAPToLoginMsgId = 62;
        public long ticks;
        public string sceneName;
        public string networkAddress;
        public int networkPort;
        public string generatedToken;

        public void Init(string sceneName, string networkAddress, int networkPort)
        {
            // Ticks make each token differ between requests; receivers do not check their age.
            this.ticks = DateTime.UtcNow.Ticks;
            this.sceneName = sceneName;
            this.networkAddress = networkAddress;
            this.networkPort = networkPort;
            this.generatedToken = GenerateToken(this);
        }

        /// <summary>
        /// Both sides must hold the same serverSecret for tokens to match. Example: ticks
        /// 638000000000000000, scene "Map01", address "localhost" and port 7770 sign the string
        /// "638000000000000000_Map01_localhost_7770". The hash is returned as Base64.
        /// </summary>
        public static string GenerateToken(MsgConnectRequestBetweenServers msg)
        {
            string secret = GlobalNetworkManager.Singleton.serverSecret ?? string.Empty;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                string data = msg.ticks + "_" + msg.sceneName + "_" + msg.networkAddress + "_" + msg.networkPort;
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Ticks are written as a packed unsigned value and cast back to long on read. Port is
            // handled the same way as a packed uint.
            writer.WritePackedUInt64((ulong)ticks);
            writer.Write(sceneName);
            writer.Write(networkAddress);
            writer.WritePackedUInt32((uint)networkPort);
            writer.Write(generatedToken);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ticks = (long)reader.ReadPackedUInt64();
            sceneName = reader.ReadString();
            networkAddress = reader.ReadString();
            networkPort = (int)reader.ReadPackedUInt32();
            generatedToken = reader.ReadString();
        }
    }
}
