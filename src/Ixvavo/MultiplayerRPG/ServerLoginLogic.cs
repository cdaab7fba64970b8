/*
 * Checks a client's login credentials on the login server and reports the outcome through a
 * callback. The username must pass a length check and a letters, digits and underscore pattern
 * before the database is queried. A failed credential check either fails the login or, when
 * autoCreateAccount is on and the username is free, creates the account. Every false outcome sends
 * the client an error; on a failed auto-create save, false is reported before ErrorDatabase is
 * sent.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class ServerLoginLogic
    {
        /// <summary>
        /// Validating client username and password before login, send client an error if invalid
        /// </summary>
        public static void LoginValidation(NetworkMessage netMsg, System.Action<bool> result)
        {
            // Reads the login message from netMsg itself, so it fits only when nothing has read
            // the message yet; OnServerLogin calls the other overload with the message already
            // parsed.
            LoginValidation(netMsg, netMsg.ReadMessage<MsgLoginFromClient>(), result);
        }

        /// <summary>
        /// A null result is allowed, since each branch checks it before invoking. Each branch that
        /// finishes invokes result exactly once.
        /// </summary>
        public static void LoginValidation(NetworkMessage netMsg, MsgLoginFromClient loginMsg, System.Action<bool> result)
        {
            LoginNetworkManager networkManager = LoginNetworkManager.Singleton;
            BaseDatabaseHandler databaseHandler = GlobalNetworkManager.DatabaseHandler;
            // Validating username
            if (!IsUserNameLengthValid(loginMsg.username))
            {
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidLoginUserNameLength, true);
                if (result != null)
                    result.Invoke(false);
                return;
            }

            // Validating username again
            if (!IsUserNameValid(loginMsg.username))
            {
                networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidLoginUserName, true);
                if (result != null)
                    result.Invoke(false);
                return;
            }

            // Check username and password
            databaseHandler.IsValidUsernameAndPassword(loginMsg.username, loginMsg.password, delegate (bool isValid)
            {
                if (isValid)
                {
                    // Success
                    if (result != null)
                        result.Invoke(true);
                }
                else if (networkManager.autoCreateAccount)
                {
                    // Login invalid, create a new account
                    databaseHandler.GetPlayerByUsername(loginMsg.username, delegate (PlayerDatabase player)
                    {
                        // If username not taken create a new account
                        if (player == null)
                        {
                            // After a successful save the result is true, so OnServerLogin goes on
                            // to load this new player by username.
                            player = new PlayerDatabase();
                            player.username = loginMsg.username;
                            player.password = loginMsg.password;
                            databaseHandler.SavePlayerDatabase(player, delegate (BaseDatabaseHandler.DatabaseResult success)
                            {
                                if (result != null)
                                    result.Invoke(success == BaseDatabaseHandler.DatabaseResult.SUCCESS);
                                if (success != BaseDatabaseHandler.DatabaseResult.SUCCESS)
                                    networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorDatabase, false);
                            });
                        }
                        else
                        {
                            // The username exists but the credentials did not match, so the login
                            // is refused with the disconnect flag set.
                            networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidLoginAccount, true);
                            if (result != null)
                                result.Invoke(false);
                        }
                    });
                }
                else
                {
                    // Login invalid, does not create a new account
                    networkManager.ClientSendError(netMsg.conn, MsgErrorFromServer.ErrorInvalidLoginAccount, true);
                    if (result != null)
                        result.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Validating username length
        /// </summary>
        public static bool IsUserNameLengthValid(string username)
        {
            // Both bounds are inclusive: with a minimum of 3 and a maximum of 20, lengths 3
            // through 20 pass.
            return username.Length >= LoginNetworkManager.Singleton.accountMinLength && username.Length <= LoginNetworkManager.Singleton.accountMaxLength;
        }

        /// <summary>
        /// Validating username format
        /// </summary>
        public static bool IsUserNameValid(string username)
        {
            // Requires at least one character and only ASCII letters, digits and underscore; for
            // example, player_01 passes, while player-01 and an empty name fail.
            return System.Text.RegularExpressions.Regex.IsMatch(username, @"^[a-zA-Z0-9_]+$");
        }
    }
}
