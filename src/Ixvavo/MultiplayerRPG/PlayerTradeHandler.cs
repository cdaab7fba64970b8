/*
 * Runs a two-player trade over UNet: clients call the public wrappers, which send Commands to the
 * server. The server checks each step, changes each side's synced state, offer list and money, and
 * tells the owning client through ClientRpcs that raise static callbacks on
 * PlayerCharacterHandler. A request stores the requester on the target's handler, and accepting
 * links both handlers through TargetPlayer in the Trading state. Each side offers items and money,
 * then locks; when both have locked, both move to ReadyToConfirm. When both confirm, offers are
 * checked again against the inventories and swapped, while LateUpdate on the server ends a trade
 * whose players die or drift apart.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class PlayerTradeHandler : CharacterComponent
    {
        /// <summary>
        /// Commands gate on exact values: offers can be edited only in Trading, Lock waits for the
        /// partner's lock, and confirming is allowed only from ReadyToConfirm.
        /// </summary>
        public const short TradeStateNone = 0;
        public const short TradeStateTrading = 1;
        public const short TradeStateLock = 2;
        public const short TradeReadyToConfirm = 3;
        public const short TradeStateConfirm = 4;

        [SyncVar]
        public short currentTradeState;
        /// <summary>
        /// One entry per ItemId (CmdAddOfferItem rejects repeats), each holding the offered amount
        /// rather than the amount held.
        /// </summary>
        public SyncListCharacterItem tradeItems = new SyncListCharacterItem();
        [SyncVar]
        public int tradeMoney;
        /// <summary>
        /// Server-side only: set on the receiver's handler by the requester's CmdSendTradeRequest,
        /// and CmdAcceptTrade succeeds only for this player's netId.
        /// </summary>
        private PlayerCharacterHandler tradeRequester;

        /// <summary>
        /// Set on the server by DoAcceptTrade and on the owning client by RpcAcceptTrade.
        /// </summary>
        public PlayerCharacterHandler TargetPlayer { get; protected set; }
        public PlayerTradeHandler TargetTradeHandler
        {
            get
            {
                if (TargetPlayer == null)
                    return null;
                return TargetPlayer.TradeHandler;
            }
        }

        private void LateUpdate()
        {
            if (!isServer)
                return;

            PlayerCharacterHandler targetPlayer = TargetPlayer;
            if (targetPlayer != null)
            {
                PlayerCharacterHandler playerHandler = PlayerHandler;
                // Ends the trade when the partner's HP is zero or below, or this player's HP is
                // exactly zero.
                if (targetPlayer.Status.CurrentHp <= 0 || playerHandler.Status.CurrentHp == 0)
                {
                    // Finish clears only this side; the partner's handler runs the same checks
                    // against this player in its own LateUpdate.
                    Finish();
                    return;
                }
                // Prepare distance condition
                float distance = Handler.ClosestDistanceBetweenColliders(targetPlayer);
                // Example: with playerActiveDistance 5, colliders 6 apart end the trade.
                if (distance > GlobalNetworkManager.Config.playerActiveDistance)
                {
                    Finish();
                    return;
                }
            }
        }

        /// <summary>
        /// Returning to TradeStateNone is what lets CmdAcceptTrade accept a new request; no RPC is
        /// sent here.
        /// </summary>
        public void ClearData()
        {
            currentTradeState = TradeStateNone;
            tradeItems.Clear();
            tradeMoney = 0;
            TargetPlayer = null;
            tradeRequester = null;
        }

        /// <summary>
        /// Inventories can change after an item is offered, so confirm checks again, e.g. 5 potions
        /// offered while 3 are held gives false.
        /// </summary>
        private bool IsOfferAvailable()
        {
            if (tradeMoney < 0 || PlayerHandler.Inventory.Money < tradeMoney)
                return false;
            foreach (CharacterItem offered in tradeItems)
            {
                CharacterItem item = PlayerHandler.Inventory.GetItem(offered.ItemId);
                if (item.IsEmpty() || item.Amount < offered.Amount)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the currently selected player's netId and then clears the selection.
        /// </summary>
        public void SendTradeRequest()
        {
            if (PlayerHandler.TargetActivePlayer == null)
                return;
            CmdSendTradeRequest(PlayerHandler.TargetActivePlayer.netId);
            PlayerHandler.ClearActivePlayer();
        }

        public void AcceptTrade(PlayerCharacterHandler target)
        {
            if (target != null)
                CmdAcceptTrade(target.netId);
        }

        public void DeclineTrade(PlayerCharacterHandler target)
        {
            if (target != null)
                CmdDeclineTrade(target.netId);
        }

        /// <summary>
        /// These wrappers do no checks; validation happens in the matching Command on the server.
        /// </summary>
        public void AddOfferItem(string itemId, int amount)
        {
            CmdAddOfferItem(itemId, amount);
        }

        public void SetOfferMoney(int amount)
        {
            CmdSetOfferMoney(amount);
        }

        public void LockTrade()
        {
            CmdLockTrade();
        }

        public void ConfirmTrade()
        {
            CmdConfirmTrade();
        }

        /// <summary>
        /// Tells the owning client first, then links the partner and opens the trade on the server.
        /// </summary>
        public void DoAcceptTrade(PlayerCharacterHandler player)
        {
            if (player != null)
            {
                RpcAcceptTrade(player.netId);
                TargetPlayer = player;
                currentTradeState = TradeStateTrading;
            }
        }

        public void DoDeclineTrade()
        {
            RpcDeclineTrade();
            ClearData();
        }

        /// <summary>
        /// One call moves goods both ways, so only the confirming side calls it. Example: A offers
        /// 100 money, B offers 2 swords; B loses 2 swords and A gains them, then A loses 100 and B
        /// gains 100.
        /// </summary>
        public void DoTransfer()
        {
            if (TargetTradeHandler == null)
                return;
            // Send opponent's items to me
            foreach (CharacterItem item in TargetTradeHandler.tradeItems)
            {
                TargetPlayer.Inventory.DecreaseItem(item.ItemId, item.Amount);
                // The entry added carries the offered Amount, not the partner's full stack.
                Handler.Inventory.AddItem(item);
            }
            TargetPlayer.Inventory.Money -= TargetTradeHandler.tradeMoney;
            Handler.Inventory.Money += TargetTradeHandler.tradeMoney;
            // Send my items to opponent
            foreach (CharacterItem item in tradeItems)
            {
                Handler.Inventory.DecreaseItem(item.ItemId, item.Amount);
                TargetPlayer.Inventory.AddItem(item);
            }
            Handler.Inventory.Money -= tradeMoney;
            TargetPlayer.Inventory.Money += tradeMoney;
        }

        public void Finish()
        {
            ClearData();
            RpcFinishTrade();
        }

        /// <summary>
        /// Overwrites any earlier pending requester on the target, then tells the target's client
        /// who is asking.
        /// </summary>
        [Command]
        private void CmdSendTradeRequest(NetworkInstanceId targetNetId)
        {
            PlayerCharacterHandler target;
            if (!PlayerHandler.IsPassActivePlayerConditions(targetNetId, out target))
                return;
            // Send trade request to client
            target.TradeHandler.tradeRequester = PlayerHandler;
            target.TradeHandler.RpcReceiveTradeRequest(netId);
        }

        [Command]
        private void CmdAcceptTrade(NetworkInstanceId targetNetId)
        {
            // Accepts only while idle and only the player whose request is pending.
            if (currentTradeState != TradeStateNone || tradeRequester == null || tradeRequester.netId != targetNetId)
                return;
            PlayerCharacterHandler target;
            // If the requester is no longer reachable, both sides are cleared and told.
            if (!PlayerHandler.IsPassActivePlayerConditions(targetNetId, out target))
            {
                if (target != null)
                    target.TradeHandler.DoDeclineTrade();
                DoDeclineTrade();
                return;
            }
            // The requester already started another trade, so only this side is cleared.
            if (target.TradeHandler.currentTradeState != TradeStateNone)
            {
                DoDeclineTrade();
                return;
            }
            target.TradeHandler.DoAcceptTrade(PlayerHandler);
            DoAcceptTrade(target);
        }

        [Command]
        private void CmdDeclineTrade(NetworkInstanceId targetNetId)
        {
            PlayerCharacterHandler target;
            // Clears the other side only if it is this player's partner, or the pending requester
            // that is still idle, so declining cannot cancel a trade the requester has with
            // someone else.
            if (UnityUtils.TryGetByNetId<PlayerCharacterHandler>(targetNetId, out target) && (target == TargetPlayer || (target == tradeRequester && target.TradeHandler.currentTradeState == TradeStateNone)))
                target.TradeHandler.DoDeclineTrade();
            DoDeclineTrade();
        }

        [Command]
        public void CmdAddOfferItem(string itemId, int amount)
        {
            if (currentTradeState != TradeStateTrading)
                return;
            // Adding the same ItemId again is ignored, so an offered amount cannot be changed by
            // adding it again.
            foreach (CharacterItem offered in tradeItems)
            {
                if (offered.ItemId == itemId)
                    return;
            }
            CharacterItem item = PlayerHandler.Inventory.GetItem(itemId);
            if (amount > 0 && !item.IsEmpty() && item.Amount >= amount)
            {
                // Example: holding 10 arrows and offering 4 stores an entry with Amount 4.
                item.Amount = amount;
                tradeItems.Add(item);
            }
        }

        [Command]
        public void CmdSetOfferMoney(int amount)
        {
            if (currentTradeState != TradeStateTrading)
                return;
            // Values outside 0 up to current money are ignored and the old offer stays.
            if (amount >= 0 && PlayerHandler.Inventory.Money >= amount)
                tradeMoney = amount;
        }

        [Command]
        private void CmdLockTrade()
        {
            if (currentTradeState != TradeStateTrading)
                return;
            PlayerCharacterHandler target = TargetPlayer;
            PlayerTradeHandler targetTradeHandler = TargetTradeHandler;
            // A partner who left or moved out of range cancels the trade for both.
            if (target == null || !PlayerHandler.IsPassActivePlayerConditions(target))
            {
                if (target != null)
                    targetTradeHandler.DoDeclineTrade();
                DoDeclineTrade();
                return;
            }
            currentTradeState = TradeStateLock;
            // This client is told its own state (isOpponent false), and the partner's client is
            // told the opponent's state (true).
            RpcTradeStateChanged(false, currentTradeState);
            targetTradeHandler.RpcTradeStateChanged(true, currentTradeState);
            // The second player to lock finds the partner already in Lock and moves both to
            // ReadyToConfirm, telling both clients with isOpponent false.
            if (targetTradeHandler.currentTradeState == currentTradeState)
            {
                currentTradeState = TradeReadyToConfirm;
                targetTradeHandler.currentTradeState = TradeReadyToConfirm;
                RpcTradeStateChanged(false, currentTradeState);
                targetTradeHandler.RpcTradeStateChanged(false, currentTradeState);
            }
        }

        [Command]
        private void CmdConfirmTrade()
        {
            if (currentTradeState != TradeReadyToConfirm)
                return;
            PlayerCharacterHandler target = TargetPlayer;
            PlayerTradeHandler targetTradeHandler = TargetTradeHandler;
            if (target == null || !PlayerHandler.IsPassActivePlayerConditions(target))
            {
                if (target != null)
                    target.TradeHandler.DoDeclineTrade();
                DoDeclineTrade();
                return;
            }
            currentTradeState = TradeStateConfirm;
            RpcTradeStateChanged(false, currentTradeState);
            targetTradeHandler.RpcTradeStateChanged(true, currentTradeState);
            // Only the second player to confirm reaches the transfer, so goods move once.
            if (targetTradeHandler.currentTradeState == currentTradeState)
            {
                // Either offer no longer covered by its inventory cancels the trade for both.
                if (!IsOfferAvailable() || !targetTradeHandler.IsOfferAvailable())
                {
                    targetTradeHandler.DoDeclineTrade();
                    DoDeclineTrade();
                    return;
                }
                // After the swap, both sides are cleared and both clients are told the trade
                // finished.
                DoTransfer();
                Finish();
                targetTradeHandler.Finish();
            }
        }

        [ClientRpc]
        public void RpcReceiveTradeRequest(NetworkInstanceId receiverNetId)
        {
            // Only the owning client acts; the parameter carries the requester's netId, which
            // CmdSendTradeRequest passes as its own netId.
            if (isLocalPlayer)
            {
                PlayerCharacterHandler requester;
                // A requester that fails the client-side checks is ignored without any callback.
                if (!PlayerHandler.IsPassActivePlayerConditions(receiverNetId, out requester))
                    return;
                if (PlayerCharacterHandler.onMeReceiveTradeRequest != null)
                    PlayerCharacterHandler.onMeReceiveTradeRequest.Invoke(PlayerHandler, requester);
            }
        }

        [ClientRpc]
        public void RpcAcceptTrade(NetworkInstanceId targetNetId)
        {
            if (isLocalPlayer)
            {
                PlayerCharacterHandler target;
                if (UnityUtils.TryGetByNetId<PlayerCharacterHandler>(targetNetId, out target))
                {
                    // Setting this on the client lets TargetTradeHandler work locally, e.g. for
                    // showing the partner's offer.
                    TargetPlayer = target;
                    if (PlayerCharacterHandler.onMeAcceptTrade != null)
                        PlayerCharacterHandler.onMeAcceptTrade.Invoke(PlayerHandler, target);
                }
            }
        }

        [ClientRpc]
        public void RpcDeclineTrade()
        {
            if (isLocalPlayer)
            {
                TargetPlayer = null;
                if (PlayerCharacterHandler.onMeDeclineTrade != null)
                    PlayerCharacterHandler.onMeDeclineTrade.Invoke(PlayerHandler);
            }
        }

        [ClientRpc]
        public void RpcTradeStateChanged(bool isOpponent, short state)
        {
            // Forwards the state and whether it belongs to the opponent to the UI callback.
            if (isLocalPlayer && PlayerCharacterHandler.onMeTradeStateChanged != null)
                PlayerCharacterHandler.onMeTradeStateChanged.Invoke(PlayerHandler, isOpponent, state);
        }

        [ClientRpc]
        public void RpcFinishTrade()
        {
            if (isLocalPlayer)
            {
                // Clears the partner on the client to match the server's ClearData.
                TargetPlayer = null;
                if (PlayerCharacterHandler.onMeFinishTrade != null)
                    PlayerCharacterHandler.onMeFinishTrade.Invoke(PlayerHandler);
            }
        }
    }
}
