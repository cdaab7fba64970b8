/*
 * Runs a non-player character whose behaviour is decided on the server. On server start it sets up
 * an AI input controller and motor, rolls experience and money rewards on each spawn, and filters
 * incoming damage by the kind of attacker. On death it pays the last recorded character attacker,
 * advances a player's kill quests and rolls item drops. Dialog, menu, shop and quest lookups read
 * the NPC script and return null instead of throwing on any out-of-range index.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class NpcHandler : CharacterHandler
    {
        public enum NpcResponseType
        {
            TALK,
            ATTACK,
        }
        
        /// <summary>
        /// Picks which attacker kinds can hurt this NPC. ALL matches no case in ReceiveDamage's
        /// switch, so it falls through and accepts every attacker.
        /// </summary>
        public enum ReceivingDamage
        {
            NONE,
            PLAYER,
            NPC,
            MONSTER,
            ALL,
        }

        public ReceivingDamage receivingDamage = ReceivingDamage.ALL;
        public NpcScript npcScript;
        [System.NonSerialized]
        public CharacterHandler attacker;
        protected int rewardingExp;
        protected int rewardingMoney;
        
        public AIInputController AI
        {
            get
            {
                // The component is fetched on every get, so each access costs a GetComponent call.
                // The first access on an object without one adds it.
                inputController = gameObject.GetComponent<AIInputController>();
                if (inputController == null)
                    inputController = gameObject.AddComponent<AIInputController>();
                return inputController as AIInputController;
            }
        }

        public NpcScript Script
        {
            get
            {
                // A script assigned on the component wins. Data's script is copied in only when
                // none is set, and it stays cached after that.
                if (npcScript == null && Data != null)
                    npcScript = Data.npcScript;
                return npcScript;
            }
        }

        public System.Collections.Generic.List<NpcDialog> Dialogs
        {
            get
            {
                if (Script == null) return null;
                return Script.dialogs;
            }
        }

        /// <summary>
        /// Returns null when there is no script or the index is outside 0..Count-1. For example,
        /// index 3 with three dialogs gives null.
        /// </summary>
        public NpcDialog? GetDialogByIndex(int dialogIndex)
        {
            if (Dialogs == null) return null;
            NpcDialog? result = null;
            if (dialogIndex >= 0 && dialogIndex < Dialogs.Count)
                result = Dialogs[dialogIndex];
            return result;
        }

        public NpcDialogMenu? GetDialogMenuByIndex(int dialogIndex, int menuIndex)
        {
            var tempDialog = GetDialogByIndex(dialogIndex);
            NpcDialogMenu? result = null;
            // A missing dialog and a bad menu index both yield null, so callers can't tell which
            // lookup failed.
            if (tempDialog.HasValue && menuIndex >= 0 && menuIndex < tempDialog.Value.menus.Length)
                result = tempDialog.Value.menus[menuIndex];
            return result;
        }

        public NpcShop? GetSellItemByIndex(int dialogIndex, int itemIndex)
        {
            var tempDialog = GetDialogByIndex(dialogIndex);
            NpcShop? result = null;
            // Works like the menu lookup but over the dialog's sellItems array.
            if (tempDialog.HasValue && itemIndex >= 0 && itemIndex < tempDialog.Value.sellItems.Length)
                result = tempDialog.Value.sellItems[itemIndex];
            return result;
        }

        public QuestData GetQuestByIndex(int dialogIndex)
        {
            var tempDialog = GetDialogByIndex(dialogIndex);
            QuestData result = null;
            if (tempDialog.HasValue)
                result = tempDialog.Value.quest;
            return result;
        }

        public override void OnStartServer()
        {
            // Init runs before the enabled flags are set. disableMovements switches off both the
            // AI and the Motor together.
            AI.Init(this);
            // Set Ai enable
            AI.enabled = !disableMovements;
            // Set Motor enable
            if (Motor != null)
                Motor.enabled = !disableMovements;
            RandomReward();
            isSetRespawnPosition = true;
            // The spawn position becomes the fixed respawn point.
            respawnPosition = transform.position;
            if (Data != null)
            {
                Status.CharacterName = Data.characterName;
                Status.Revive();
            }
            base.OnStartServer();
        }

        public void RandomReward()
        {
            if (isServer && Data != null)
            {
                // With int arguments Random.Range excludes the maximum, so min 10 and max 20 give
                // 10..19. Equal bounds give the minimum.
                rewardingExp = Random.Range(Data.rewardExpMin, Data.rewardExpMax);
                rewardingMoney = Random.Range(Data.rewardMoneyMin, Data.rewardMoneyMax);
            }
        }
        
        public void DropItems()
        {
            if (isServer && Data != null)
            {
                var itemDrops = Data.itemDrops;
                if (itemDrops == null || itemDrops.Length == 0)
                    return;
                
                for (var i = 0; i < itemDrops.Length; ++i)
                {
                    var itemDrop = itemDrops[i];
                    // Entries with no item, a non-positive amount or a non-positive rate are
                    // skipped without rolling.
                    if (itemDrop.item == null || itemDrop.amount <= 0 || itemDrop.dropRate <= 0f)
                        continue;

                    var dropOrNot = Random.Range(0f, 1f);
                    // One roll is made per entry, so several items can drop at once. A rate of
                    // 0.25 drops when the roll is below 0.25, about one time in four.
                    if (dropOrNot < itemDrop.dropRate)
                    {
                        this.SpawnDropItem(new CharacterItem(itemDrop.item.name), itemDrop.amount, transform.position);
                    }
                }
            }
        }

        protected override void OnSpawn(Vector3 position)
        {
            // Rewards are rerolled here so each respawn pays a fresh amount.
            RandomReward();
            base.OnSpawn(position);
        }

        protected override void OnDead()
        {
            if (isServer)
            {
                // Add exp and money to killer
                if (attacker != null)
                {
                    // Pays whoever was recorded last, which is not necessarily the character that
                    // struck the final blow.
                    attacker.Status.CollectExp += rewardingExp;
                    attacker.Inventory.Money += rewardingMoney;
                    // If this is players who attacked, collect kill monster quest progress
                    if (attacker is PlayerCharacterHandler)
                        (attacker as PlayerCharacterHandler).Quests.IncreaseKillProgresses(DataName, 1);
                    // Cleared so the next life does not pay an earlier attacker.
                    attacker = null;
                }
                DropItems();
            }
            base.OnDead();
        }

        public virtual NpcResponseType GetNpcResponseTypeForCharacter(CharacterHandler characterHandler)
        {
            // Every character gets TALK here; subclasses override this to answer ATTACK.
            return NpcResponseType.TALK;
        }

        public override void ReceiveDamage(GameEntity attacker, int damage, bool isDamageIgnoreCharacterDefend)
        {
            switch (receivingDamage)
            {
                case ReceivingDamage.NONE:
                    return;
                case ReceivingDamage.MONSTER:
                    if (!(attacker is MonsterHandler))
                        return;
                    break;
                case ReceivingDamage.NPC:
                    if (!(attacker is NpcHandler))
                        return;
                    break;
                case ReceivingDamage.PLAYER:
                    if (!(attacker is PlayerCharacterHandler))
                        return;
                    break;
            }
            // The attacker is recorded after the receiving-damage filter, so a character whose
            // hit is ignored is not the one paid on death. A non-character attacker leaves the
            // previously recorded attacker in place.
            if (attacker is CharacterHandler)
                this.attacker = attacker as CharacterHandler;
            // The AI is told about any attacker that passed the filter, including ones that are
            // not characters.
            AI.NotifyAttacked(attacker);
            base.ReceiveDamage(attacker, damage, isDamageIgnoreCharacterDefend);
        }
        
        public override bool IsPassControlCondition()
        {
            // Control passes only on the server instance.
            return isServer;
        }
    }
}
