/*
 * Client methods turn player choices into server commands. The server keeps TargetNpcTalk, checks
 * each request against that NPC's dialogs and answers with RpcNpcTalk or RpcCloseNpcDialog. Only
 * the local player's copy acts on these, mirroring TargetNpcTalk and raising the static events.
 * Every command after CmdNpcTalk needs TargetNpcTalk to be set by DoNpcTalk, and without it they
 * return without effect. Quest dialogs pass through GetQuestDialogIndex, which may grant rewards,
 * while shop commands change money and items only after their checks pass.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// The server keeps the NPC being talked to and decides every dialog shown; the local player
    /// is told through onMeNpcTalk and onMeCloseNpcDialog.
    /// </summary>
    public class PlayerNpcTalkHandler : CharacterComponent
    {
        public NpcHandler TargetNpcTalk { get; protected set; }

        /// <summary>
        /// Talks to the nearest NPC within the talk distance, measured between the two bodies as the server does.
        /// </summary>
        public void NpcTalk()
        {
            // Only NPCs that answer this character with TALK are candidates. A null result sends
            // nothing, because NpcTalk checks for null.
            NpcTalk(Handler.FindNearest<NpcHandler>(GlobalNetworkManager.Config.npcTalkDistance,
                npc => npc.GetNpcResponseTypeForCharacter(Handler) == NpcHandler.NpcResponseType.TALK));
        }

        public void NpcTalk(NpcHandler npc)
        {
            // Only the net id is sent, and the server looks the NPC up again and repeats every
            // check.
            if (npc != null)
                CmdNpcTalk(npc.netId);
        }

        public void SelectNpcDialogMenu(int dialogIndex, int menuIndex)
        {
            CmdSelectNpcDialogMenu(dialogIndex, menuIndex);
        }

        public void AcceptNpcQuest(int dialogIndex)
        {
            CmdAcceptNpcQuest(dialogIndex);
        }

        public void DeclineNpcQuest(int dialogIndex)
        {
            CmdDeclineNpcQuest(dialogIndex);
        }

        public void BuyNpcItem(int dialogIndex, int itemIndex, int amount)
        {
            CmdBuyNpcItem(dialogIndex, itemIndex, amount);
        }

        public void SellItemToNpc(string itemId, int amount)
        {
            CmdSellItemToNpc(itemId, amount);
        }

        #region Server
        public void DoNpcTalk(NpcHandler npc)
        {
            // Both must be alive, the NPC must answer TALK and the collider distance must be
            // within the config's talk distance. A failed check returns silently and leaves
            // TargetNpcTalk as it was.
            if (npc == null || npc.IsDead() || Handler.IsDead() || npc.GetNpcResponseTypeForCharacter(Handler) != NpcHandler.NpcResponseType.TALK ||
                Handler.ClosestDistanceBetweenColliders(npc) > GlobalNetworkManager.Config.npcTalkDistance)
                return;
            TargetNpcTalk = npc;
            // A talk always opens at dialog 0.
            DoShowNpcDialog(0);
        }

        /// <summary>
        /// An index without a dialog closes the talk. A quest dialog is swapped for the one that fits
        /// the player's quest: in progress, just cleared (the rewards are given) or cleared before.
        /// </summary>
        public void DoShowNpcDialog(int dialogIndex)
        {
            var dialog = TargetNpcTalk != null ? TargetNpcTalk.GetDialogByIndex(dialogIndex) : null;
            // The quest swap applies only to quest dialogs that have a quest set. With no target,
            // dialog is null and the talk is closed.
            if (dialog.HasValue && dialog.Value.type == NpcDialog.DialogType.Quest && dialog.Value.quest != null)
            {
                dialogIndex = GetQuestDialogIndex(dialogIndex, dialog.Value);
                // The swapped index may name no dialog, and that also closes the talk.
                dialog = TargetNpcTalk.GetDialogByIndex(dialogIndex);
            }
            if (!dialog.HasValue)
            {
                DoCloseNpcDialog();
                return;
            }
            // Only the index is sent, and each client looks the dialog up on its own copy of the
            // NPC.
            RpcNpcTalk(TargetNpcTalk.netId, dialogIndex);
        }

        /// <summary>
        /// If the player does not have the quest, the original index is kept so the offer is shown.
        /// A cleared quest shows the offer again when it can repeat, and otherwise the cleared
        /// dialog. If any progress is not yet passed, the in-progress dialog is shown. Otherwise
        /// the quest is marked clear and rewarded once, and the clear dialog is shown. Because
        /// IsClear is now set, a later visit takes the cleared branch and pays nothing more.
        /// </summary>
        protected int GetQuestDialogIndex(int dialogIndex, NpcDialog dialog)
        {
            var quests = PlayerHandler.Quests;
            var questIndex = quests.GetQuestIndexByDataName(dialog.quest.name);
            if (questIndex < 0)
                return dialogIndex;
            var quest = quests.Quests[questIndex];
            if (quest.IsClear)
                return dialog.quest.canRepeat ? dialogIndex : dialog.questClearedDialogIndex;
            if (!quest.IsPassesAllProgresses())
                return dialog.questInProgressDialogIndex;
            quest.IsClear = true;
            quest.ClearCount++;
            quests.Quests[questIndex] = quest;
            Handler.Status.CollectExp += dialog.quest.rewardExp;
            Handler.Inventory.Money += dialog.quest.rewardMoney;
            if (dialog.quest.rewardItems != null)
            {
                foreach (var rewardItem in dialog.quest.rewardItems)
                {
                    // Reward entries without an item are skipped.
                    if (rewardItem.item != null)
                        Handler.Inventory.AddItemByDataName(rewardItem.item.name, rewardItem.amount);
                }
            }
            return dialog.questClearDialogIndex;
        }

        public void DoCloseNpcDialog()
        {
            TargetNpcTalk = null;
            RpcCloseNpcDialog();
        }

        protected bool TryGetTalkingDialog(int dialogIndex, NpcDialog.DialogType type, out NpcDialog dialog)
        {
            // Returns false when there is no target, the index has no dialog or the type differs.
            // In that case dialog is NpcDialog.Empty.
            var result = TargetNpcTalk != null ? TargetNpcTalk.GetDialogByIndex(dialogIndex) : null;
            dialog = result.HasValue ? result.Value : NpcDialog.Empty;
            return result.HasValue && dialog.type == type;
        }

        [Command]
        private void CmdNpcTalk(NetworkInstanceId npcNetId)
        {
            NpcHandler npc;
            if (UnityUtils.TryGetByNetId(npcNetId, out npc))
                DoNpcTalk(npc);
        }

        [Command]
        private void CmdSelectNpcDialogMenu(int dialogIndex, int menuIndex)
        {
            var menu = TargetNpcTalk != null ? TargetNpcTalk.GetDialogMenuByIndex(dialogIndex, menuIndex) : null;
            // A menu index that does not exist is ignored.
            if (!menu.HasValue)
                return;
            if (menu.Value.isCloseDialog)
                DoCloseNpcDialog();
            else
                DoShowNpcDialog(menu.Value.showingDialogIndex);
        }

        [Command]
        private void CmdAcceptNpcQuest(int dialogIndex)
        {
            NpcDialog dialog;
            if (!TryGetTalkingDialog(dialogIndex, NpcDialog.DialogType.Quest, out dialog) || dialog.quest == null)
                return;
            var quests = PlayerHandler.Quests;
            var questIndex = quests.GetQuestIndexByDataName(dialog.quest.name);
            // A new quest is added, and a cleared repeatable quest is reset with its progresses
            // cleared. A quest in progress, or one cleared that cannot repeat, is left as it is,
            // yet the accept dialog is still shown.
            if (questIndex < 0)
            {
                quests.AddQuest(new CharacterQuest(dialog.quest.name));
            }
            else if (quests.Quests[questIndex].IsClear && dialog.quest.canRepeat)
            {
                var quest = quests.Quests[questIndex];
                quest.IsClear = false;
                quest.ClearProgresses();
                quests.Quests[questIndex] = quest;
            }
            DoShowNpcDialog(dialog.acceptQuestDialogIndex);
        }

        [Command]
        private void CmdDeclineNpcQuest(int dialogIndex)
        {
            NpcDialog dialog;
            if (TryGetTalkingDialog(dialogIndex, NpcDialog.DialogType.Quest, out dialog))
                DoShowNpcDialog(dialog.declineQuestDialogIndex);
        }

        [Command]
        private void CmdBuyNpcItem(int dialogIndex, int itemIndex, int amount)
        {
            NpcDialog dialog;
            // A zero or negative amount is rejected before any lookup.
            if (amount <= 0 || !TryGetTalkingDialog(dialogIndex, NpcDialog.DialogType.Shop, out dialog))
                return;
            var sellItem = TargetNpcTalk.GetSellItemByIndex(dialogIndex, itemIndex);
            if (!sellItem.HasValue || sellItem.Value.item == null)
                return;
            var item = new CharacterItem(sellItem.Value.item.name);
            item.Amount = amount;
            // For example, a price of 10 with amount 3 costs 30, and a player holding 25 money is
            // refused.
            var price = sellItem.Value.price * amount;
            var inventory = Handler.Inventory;
            // Both checks come before any change, so a refused purchase leaves money and items
            // untouched.
            if (inventory.Money < price || !inventory.CanAddItem(item))
                return;
            inventory.Money -= price;
            inventory.AddItem(item);
        }

        [Command]
        private void CmdSellItemToNpc(string itemId, int amount)
        {
            var inventory = Handler.Inventory;
            // The item is read before it is decreased so its data, and therefore its sell price,
            // is still available.
            var item = inventory.GetItem(itemId);
            if (TargetNpcTalk == null || item.IsEmpty() || !inventory.DecreaseItem(itemId, amount))
                return;
            // Money is paid only when DecreaseItem succeeds. For example, a sell price of 4 with
            // amount 5 adds 20.
            inventory.Money += item.Data.sellPrice * amount;
        }
        #endregion

        #region Client
        [ClientRpc]
        private void RpcNpcTalk(NetworkInstanceId npcNetId, int dialogIndex)
        {
            NpcHandler npc;
            // The RPC runs on every client's copy of this player, and only the local player's copy
            // reacts.
            if (!isLocalPlayer || !UnityUtils.TryGetByNetId(npcNetId, out npc))
                return;
            TargetNpcTalk = npc;
            var dialog = npc.GetDialogByIndex(dialogIndex);
            // The event fires only when this client's NPC copy has the dialog at that index.
            if (dialog.HasValue && PlayerCharacterHandler.onMeNpcTalk != null)
                PlayerCharacterHandler.onMeNpcTalk(PlayerHandler, dialogIndex, dialog.Value);
        }

        [ClientRpc]
        private void RpcCloseNpcDialog()
        {
            if (!isLocalPlayer)
                return;
            TargetNpcTalk = null;
            if (PlayerCharacterHandler.onMeCloseNpcDialog != null)
                PlayerCharacterHandler.onMeCloseNpcDialog(PlayerHandler);
        }
        #endregion
    }
}
