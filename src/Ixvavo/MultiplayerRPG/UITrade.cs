/*
 * Drives the player-to-player trade window for the local player and the player they trade with.
 * Every LateUpdate, until Finish is called or the target is gone, it mirrors both sides' offered
 * items and money into pooled item widgets and labels. Button clicks and dropped items go to the
 * local player's trade handler. Buttons and lock overlays follow the states passed to
 * SetCurrentPlayerTradeState and SetTargetPlayerTradeState. Setup resets both sides to the new
 * state and empties the display for a new trade.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class UITrade : UIBase
    {
        /// <summary>
        /// State codes; SetCurrentPlayerTradeState maps each one to button visibility,
        /// interactivity and the lock overlay.
        /// </summary>
        private const short TRADE_STATE_NEW = 1;
        private const short TRADE_STATE_LOCK = 2;
        private const short TRADE_STATE_ACCEPT = 3;
        private const short TRADE_STATE_CONFIRM = 4;

        public Text labelTargetCharacterName;
        public Text labelCurrentPlayerOfferMoney;
        public Text labelTargetPlayerOfferMoney;
        public UIItem uiTradeItemPrototype;
        public Transform currentPlayerOfferItemsContainer;
        public Transform targetPlayerOfferItemsContainer;
        public Button offerMoneyButton;
        public Button lockButton;
        public Button confirmButton;
        public GameObject currentPlayerLockOverlay;
        public GameObject targetPlayerLockOverlay;

        /// <summary>
        /// Last state set for the local player; checked before items or money are offered.
        /// </summary>
        private short currentPlayerState;
        private bool isFinish;
        /// <summary>
        /// Widget pools per side, reused and hidden rather than destroyed between frames.
        /// </summary>
        private List<UIItem> currentPlayerItems = new List<UIItem>();
        private List<UIItem> targetPlayerItems = new List<UIItem>();

        /// <summary>
        /// Read through the local player's trade handler on every access, so a changed target shows
        /// on the next frame.
        /// </summary>
        public PlayerCharacterHandler TargetPlayer
        {
            get { return PlayerCharacterHandler.Me.TradeHandler.TargetPlayer; }
        }

        public PlayerCharacterHandler CurrentPlayer
        {
            get { return PlayerCharacterHandler.Me; }
        }

        private void Start()
        {
            if (offerMoneyButton != null)
                offerMoneyButton.onClick.SetListener(OnClickOfferMoney);
            if (lockButton != null)
                lockButton.onClick.SetListener(OnClickLock);
            if (confirmButton)
                confirmButton.onClick.SetListener(OnClickConfirm);
        }

        private void LateUpdate()
        {
            // Both sides are re-read every frame, so the view needs no change events; with no
            // target or after Finish nothing is refreshed.
            if (TargetPlayer == null || isFinish)
                return;
            SetTradeItems(CurrentPlayer, currentPlayerItems, currentPlayerOfferItemsContainer);
            SetTradeItems(TargetPlayer, targetPlayerItems, targetPlayerOfferItemsContainer);
            if (labelCurrentPlayerOfferMoney != null)
                labelCurrentPlayerOfferMoney.text = CurrentPlayer.TradeHandler.tradeMoney.ToString("N0");
            if (labelTargetPlayerOfferMoney != null)
                labelTargetPlayerOfferMoney.text = TargetPlayer.TradeHandler.tradeMoney.ToString("N0");
        }

        protected void SetTradeItems(PlayerCharacterHandler player, List<UIItem> list, Transform container)
        {
            int spawnCount = 0;
            // The first loop reuses pooled widgets and instantiates more when the pool runs out;
            // the second hides leftovers. E.g. 2 items with 4 pooled widgets reuse widgets 0 and 1
            // and hide 2 and 3; 5 items reuse all 4 and create one.
            for (; spawnCount < player.TradeHandler.tradeItems.Count; ++spawnCount)
            {
                var item = player.TradeHandler.tradeItems[spawnCount];
                UIItem ui = null;
                if (spawnCount < list.Count)
                {
                    ui = list[spawnCount];
                }
                else
                {
                    ui = Instantiate(uiTradeItemPrototype);
                    // localScale is reset after SetParent, which otherwise keeps the prototype's
                    // world scale.
                    ui.transform.SetParent(container);
                    ui.transform.localScale = Vector3.one;
                    list.Add(ui);
                }
                ui.characterItem = item;
                ui.gameObject.SetActive(true);
            }
            for (; spawnCount < list.Count; ++spawnCount)
            {
                // Hidden widgets stay in the list so a growing offer can reuse them.
                list[spawnCount].gameObject.SetActive(false);
            }
        }

        protected void HideTradeItems(List<UIItem> list)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                list[i].gameObject.SetActive(false);
            }
        }

        public void Setup()
        {
            // Both sides start in the new state, which shows an enabled lock button and hides the
            // confirm button.
            SetCurrentPlayerTradeState(TRADE_STATE_NEW);
            SetTargetPlayerTradeState(TRADE_STATE_NEW);
            HideTradeItems(currentPlayerItems);
            HideTradeItems(targetPlayerItems);
            if (labelCurrentPlayerOfferMoney != null)
                labelCurrentPlayerOfferMoney.text = "0";
            if (labelTargetPlayerOfferMoney != null)
                labelTargetPlayerOfferMoney.text = "0";
            // Without a target the money labels are still zeroed, but the name and isFinish are
            // left untouched; LateUpdate stays idle while the target is null.
            if (TargetPlayer == null)
                return;
            if (labelTargetCharacterName != null)
                labelTargetCharacterName.text = TargetPlayer.Status.CharacterName;
            isFinish = false;
        }

        /// <summary>
        /// Offers cannot change once locked; dropping an item adds it, asking for an amount if it
        /// stacks.
        /// </summary>
        public void OnClickItemArea()
        {
            if (currentPlayerState != TRADE_STATE_NEW)
                return;
            var selectedItem = UIInGameController.Singleton.SelectedItem;
            if (selectedItem != null)
            {
                var item = selectedItem.characterItem;
                if (!item.IsEmpty())
                {
                    if (item.MaxAmount > 1)
                        OnSelectingItemToTrade(item);
                    else
                        OnSelectingItemToTradeAmount(item, 1);
                }
                // The dragged icon is removed whether or not an item was offered.
                UIInGameController.Singleton.DestroySelectedIcon();
            }
        }

        protected void OnSelectingItemToTrade(CharacterItem item)
        {
            // Passes OnSelectingItemToTradeAmount as the callback for the amount the player picks.
            UIInGameController.Singleton.ShowItemAmount(item, OnSelectingItemToTradeAmount);
        }

        protected void OnSelectingItemToTradeAmount(CharacterItem item, int amount)
        {
            PlayerCharacterHandler.Me.TradeHandler.AddOfferItem(item.ItemId, amount);
        }

        public void OnClickOfferMoney()
        {
            // Only the locked state is rejected here; in other states the button's interactable
            // flag, set only for the new state, keeps Unity from firing the click.
            if (currentPlayerState == TRADE_STATE_LOCK)
                return;
            // The amount prompt is reused with an empty item, and the number entered becomes the
            // offered money.
            UIInGameController.Singleton.ShowItemAmount(CharacterItem.Empty, OnSettingOfferMoney);
        }

        protected void OnSettingOfferMoney(CharacterItem item, int amount)
        {
            PlayerCharacterHandler.Me.TradeHandler.SetOfferMoney(amount);
        }

        public void OnClickLock()
        {
            // Clicks from a dead player are ignored.
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.TradeHandler.LockTrade();
        }

        public void OnClickConfirm()
        {
            if (!PlayerCharacterHandler.Me.IsDead())
                PlayerCharacterHandler.Me.TradeHandler.ConfirmTrade();
        }

        public void SetCurrentPlayerTradeState(short state)
        {
            currentPlayerState = state;
            if (currentPlayerLockOverlay != null)
                currentPlayerLockOverlay.SetActive(state == TRADE_STATE_LOCK);
            // Money can only be offered while the state is new.
            if (offerMoneyButton != null)
                offerMoneyButton.interactable = state == TRADE_STATE_NEW;
            // E.g. NEW shows an enabled lock button and hides confirm; LOCK keeps the lock button
            // visible but disabled with the overlay on; ACCEPT swaps in an enabled confirm button;
            // CONFIRM leaves confirm visible but disabled.
            if (lockButton != null)
            {
                lockButton.gameObject.SetActive(state == TRADE_STATE_NEW || state == TRADE_STATE_LOCK);
                lockButton.interactable = state == TRADE_STATE_NEW;
            }
            if (confirmButton != null)
            {
                confirmButton.gameObject.SetActive(state == TRADE_STATE_ACCEPT || state == TRADE_STATE_CONFIRM);
                confirmButton.interactable = state == TRADE_STATE_ACCEPT;
            }
        }

        public void SetTargetPlayerTradeState(short state)
        {
            // Only the overlay reflects the other side's state; the state itself is not stored.
            if (targetPlayerLockOverlay != null)
                targetPlayerLockOverlay.SetActive(state == TRADE_STATE_LOCK);
        }

        public void Finish()
        {
            // Stops LateUpdate from refreshing widgets after the trade ends; Setup clears it
            // again.
            isFinish = true;
            Hide();
        }
    }
}
