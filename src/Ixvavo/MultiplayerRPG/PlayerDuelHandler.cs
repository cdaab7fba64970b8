/*
 * Runs player-versus-player duels over Unity's UNet networking. A client calls SendDuelRequest,
 * AcceptDuel or DeclineDuel, which send Commands to the server. The server records the requester
 * on the target's handler, re-checks both players, stamps one shared accept time and sends
 * ClientRpcs that set TargetPlayer and raise static events on the owning client. While a target is
 * set, the server's LateUpdate ends the duel on a death, on timeout or when the players move too
 * far apart. Finish then clears this handler and broadcasts the result.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class PlayerDuelHandler : CharacterComponent
    {
        /// <summary>
        /// Result codes sent in RpcFinishDuel, seen from this player's side: win is 1, lose is -1
        /// and draw is 0.
        /// </summary>
        public const short DuelResultWin = 1;
        public const short DuelResultLose = -1;
        public const short DuelResultDraw = 0;
        /// <summary>
        /// Set on the server in CmdAcceptDuel with the same server time for both duelists, so both
        /// timeouts start together.
        /// </summary>
        [SyncVar]
        public float lastMatchAcceptTime;
        /// <summary>
        /// Server-side only; the requester's CmdSendDuelRequest writes it on the receiver's
        /// handler, and a newer request overwrites an older one.
        /// </summary>
        private PlayerCharacterHandler duelRequester;

        public PlayerCharacterHandler TargetPlayer { get; protected set; }
        public PlayerDuelHandler TargetDuelHandler
        {
            get
            {
                if (TargetPlayer == null)
                    return null;
                return TargetPlayer.DuelHandler;
            }
        }

        void LateUpdate()
        {
            // Only the server decides when a duel ends; clients learn the result through
            // RpcFinishDuel.
            if (!isServer)
                return;

            var target = TargetPlayer;
            if (target != null)
            {
                var player = PlayerHandler;
                if (target.Status.CurrentHp <= 0 || player.Status.CurrentHp <= 0)
                {
                    // Some one's dead, finish the duel --> player who's still alive is a winner
                    Finish();
                    return;
                }
                // Example: with duelDuration 60 and the accept stamped at server time 100, the
                // duel ends once ServerTime reaches 160.
                if (GameNetworkManager.ServerTime - lastMatchAcceptTime >= GlobalNetworkManager.Config.duelDuration)
                {
                    // Time out, finish the duel --> player who's still has more Hp% is winner
                    Finish();
                    return;
                }
                // Each duelist's handler runs these checks every frame and finishes the duel for
                // its own player.
                if (Handler.ClosestDistanceBetweenColliders(target) > GlobalNetworkManager.Config.playerDuelDistance)
                {
                    // Too far from target, force finish the duel --> it's a draw
                    Finish(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Resets only this handler; the opponent's handler is reset when its own LateUpdate calls
        /// Finish.
        /// </summary>
        public void ClearData()
        {
            lastMatchAcceptTime = 0;
            TargetPlayer = null;
            duelRequester = null;
        }

        /// <summary>
        /// Client entry point: the request goes to the currently selected active player, and that
        /// selection is cleared after the command is sent.
        /// </summary>
        public void SendDuelRequest()
        {
            if (PlayerHandler.TargetActivePlayer == null)
                return;
            // Send request to target player
            CmdSendDuelRequest(PlayerHandler.TargetActivePlayer.netId);
            // Clear target player
            PlayerHandler.ClearActivePlayer();
        }

        public void AcceptDuel(PlayerCharacterHandler target)
        {
            if (target != null)
                CmdAcceptDuel(target.netId);
        }

        public void DeclineDuel(PlayerCharacterHandler target)
        {
            if (target != null)
                CmdDeclineDuel(target.netId);
        }

        /// <summary>
        /// Server-side: tells this player's client who the opponent is and sets TargetPlayer on the
        /// server so LateUpdate starts watching the duel.
        /// </summary>
        public void DoAcceptDuel(PlayerCharacterHandler player)
        {
            if (player != null)
            {
                RpcAcceptDuel(player.netId);
                TargetPlayer = player;
            }
        }

        public void DoDeclineDuel()
        {
            RpcDeclineDuel();
        }

        public void Finish(bool forceDraw = false)
        {
            short result = DuelResultDraw;
            var player = PlayerHandler;
            var target = TargetPlayer;
            if (!forceDraw)
            {
                // Reads both players' status, so a target must be set unless forceDraw is true.
                // Example: 40% HP against 65% gives Lose, and equal rates stay Draw.
                if (player.Status.CurrentHpRate < target.Status.CurrentHpRate)
                    result = DuelResultLose;
                else if (player.Status.CurrentHpRate > target.Status.CurrentHpRate)
                    result = DuelResultWin;
            }
            Finish(result);
        }

        public void Finish(short result)
        {
            // Clearing first leaves TargetPlayer null, so LateUpdate stops checking from the next
            // frame.
            ClearData();
            RpcFinishDuel(result);
        }

        #region Network functions
        [Command]
        void CmdSendDuelRequest(NetworkInstanceId targetNetId)
        {
            PlayerCharacterHandler target;
            // Re-checks on the server the conditions used to pick an active player; if they fail,
            // the request is dropped without a reply.
            if (!PlayerHandler.IsPassActivePlayerConditions(targetNetId, out target))
                return;

            target.DuelHandler.duelRequester = PlayerHandler;
            target.DuelHandler.RpcReceiveDuelRequest(netId);
        }

        [Command]
        void CmdAcceptDuel(NetworkInstanceId targetNetId)
        {
            // Only the player who last requested a duel from this player can be accepted; any
            // other id is ignored.
            if (duelRequester == null || duelRequester.netId != targetNetId)
                return;
            PlayerCharacterHandler target;
            // If the conditions fail, both sides receive a decline.
            if (!PlayerHandler.IsPassActivePlayerConditions(targetNetId, out target))
            {
                // One of the players not ready for duel
                // So the duel requesting is declined
                if (target != null)
                    target.DuelHandler.DoDeclineDuel();
                DoDeclineDuel();
                return;
            }
            var currentTime = GameNetworkManager.ServerTime;
            lastMatchAcceptTime = currentTime;
            target.DuelHandler.lastMatchAcceptTime = currentTime;
            // Each handler gets the other player as its TargetPlayer.
            target.DuelHandler.DoAcceptDuel(PlayerHandler);
            DoAcceptDuel(target);
        }

        [Command]
        void CmdDeclineDuel(NetworkInstanceId targetNetId)
        {
            PlayerCharacterHandler target;
            // The requester is told only when the id matches, but the stored requester is cleared
            // and the decliner gets RpcDeclineDuel either way.
            if (UnityUtils.TryGetByNetId(targetNetId, out target) && target == duelRequester)
                target.DuelHandler.DoDeclineDuel();
            duelRequester = null;
            DoDeclineDuel();
        }

        [ClientRpc]
        public void RpcReceiveDuelRequest(NetworkInstanceId receiverNetId)
        {
            // The RPC reaches every client's copy of this player; only the owning client acts on
            // it.
            if (isLocalPlayer)
            {
                PlayerCharacterHandler receiver;
                // The id passed is the requester's; it is resolved here and checked again before
                // the event fires with this player and the requester.
                if (!PlayerHandler.IsPassActivePlayerConditions(receiverNetId, out receiver))
                    return;
                // Only receiver can receive duel request
                if (PlayerCharacterHandler.onMeReceiveDuelRequest != null)
                    PlayerCharacterHandler.onMeReceiveDuelRequest(PlayerHandler, receiver);
            }
        }

        [ClientRpc]
        public void RpcAcceptDuel(NetworkInstanceId targetNetId)
        {
            if (isLocalPlayer)
            {
                PlayerCharacterHandler target;
                if (UnityUtils.TryGetByNetId(targetNetId, out target))
                {
                    // Sets the owning client's copy; the server copy is set separately in
                    // DoAcceptDuel.
                    TargetPlayer = target;
                    if (PlayerCharacterHandler.onMeAcceptDuel != null)
                        PlayerCharacterHandler.onMeAcceptDuel(PlayerHandler, target);
                }
            }
        }

        [ClientRpc]
        public void RpcDeclineDuel()
        {
            if (isLocalPlayer)
            {
                TargetPlayer = null;
                if (PlayerCharacterHandler.onMeDeclineDuel != null)
                    PlayerCharacterHandler.onMeDeclineDuel(PlayerHandler);
            }
        }

        [ClientRpc]
        public void RpcFinishDuel(short duelResult)
        {
            if (isLocalPlayer)
            {
                TargetPlayer = null;
                if (PlayerCharacterHandler.onMeFinishDuel != null)
                    PlayerCharacterHandler.onMeFinishDuel(PlayerHandler, duelResult);
            }
        }
        #endregion
    }
}
