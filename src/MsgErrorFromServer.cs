/*
 * Server error message 53 carrying an error code and a causesDisconnect flag. The code is one of
 * the ten constants declared here, which GetErrorCodeToString turns into readable names.
 */
using UnityEngine.Networking;

public class MsgErrorFromServer : MessageBase
{
    public const short MsgId = 53;
    public const short ErrorInvalidMessage = 1;
    public const short ErrorInvalidData = 2;
    public const short ErrorInvalidHostType = 3;
    public const short ErrorInvalidLoginUserNameLength = 4;
    public const short ErrorInvalidLoginUserName = 5;
    public const short ErrorInvalidLoginAccount = 6;
    public const short ErrorAccountLoggedIn = 7;
    public const short ErrorSceneNotReady = 8;
    public const short ErrorCharacterNameAlreadyExists = 9;
    public const short ErrorDatabase = 10;
    public short errorCode;
    public bool causesDisconnect;

    /// <summary>
    /// Unknown codes, including zero, return an empty string. ErrorSceneNotReady is reported as
    /// "ErrorMapNotReady", not as its constant's name.
    /// </summary>
    public static string GetErrorCodeToString(short code)
    {
        switch (code)
        {
            case ErrorInvalidMessage:
                return "ErrorInvalidMessage";
            case ErrorInvalidData:
                return "ErrorInvalidData";
            case ErrorInvalidHostType:
                return "ErrorInvalidHostType";
            case ErrorInvalidLoginUserNameLength:
                return "ErrorInvalidLoginUserNameLength";
            case ErrorInvalidLoginUserName:
                return "ErrorInvalidLoginUserName";
            case ErrorInvalidLoginAccount:
                return "ErrorInvalidLoginAccount";
            case ErrorAccountLoggedIn:
                return "ErrorAccountLoggedIn";
            case ErrorSceneNotReady:
                return "ErrorMapNotReady";
            case ErrorCharacterNameAlreadyExists:
                return "ErrorCharacterNameAlreadyExists";
            case ErrorDatabase:
                return "ErrorDatabase";
            default:
                return string.Empty;
        }
    }

    public override void Serialize(NetworkWriter writer)
    {
        // The short is sent as a packed uint and cast back on read, so it round-trips. Example: -1
        // becomes 4294967295 on the wire and -1 again after reading.
        writer.WritePackedUInt32((uint)errorCode);
        writer.Write(causesDisconnect);
    }

    public override void Deserialize(NetworkReader reader)
    {
        errorCode = (short)reader.ReadPackedUInt32();
        causesDisconnect = reader.ReadBoolean();
    }
}
