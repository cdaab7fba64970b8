/*
 * Gives numeric identifiers to custom UNet network messages, placed above the library's built-in
 * message types in MsgType.Highest.
 */
using UnityEngine;
using UnityEngine.Networking;

public enum MessageId
{
    /// <summary>
    /// Offsets start at one past MsgType.Highest and rise by one, so new entries should take the
    /// next free offset to keep values unique.
    /// </summary>
    ToServerLoginMsgId = MsgType.Highest + 1,
    ToServerCharacterCreateMsgId = MsgType.Highest + 2,
    ToServerCharacterDeleteMsgId = MsgType.Highest + 3,
    ToServerCharacterSelectMsgId = MsgType.Highest + 4,
    ToServerCharacterJoinMsgId = MsgType.Highest + 5,
    ToClientErrorMsg = MsgType.Highest + 6,
    ToClientPlayerReceiveMsgId = MsgType.Highest + 7,
    ToClientCharacterCreateMsgId = MsgType.Highest + 8,
    ToClientCharacterDeleteMsgId = MsgType.Highest + 9,
    ToClientGameServerReceiveMsgId = MsgType.Highest + 10,
    ToClientCharacterAddedToGame = MsgType.Highest + 11,
    ToClientServerTime = MsgType.Highest + 12,
    /// <summary>
    /// These entries carry connection handshakes between the login, game, chat and IAP servers.
    /// </summary>
    ToLoginConnectRequestFromGame = MsgType.Highest + 13,
    ToLoginConnectRequestFromChat = MsgType.Highest + 14,
    ToLoginConnectRequestFromIAP = MsgType.Highest + 15,
    ToAnyConnectReponseFromLogin = MsgType.Highest + 16,
    ToServerChatLoginRequestMsgId = MsgType.Highest + 17,
    ToIAPConnectRequestFromGame = MsgType.Highest + 18,
    ToAnyConnectReponseFromIAP = MsgType.Highest + 19,
    ToGameBuyProductResponseFromIAP = MsgType.Highest + 20,
}
