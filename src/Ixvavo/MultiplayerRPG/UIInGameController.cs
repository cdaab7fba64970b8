/*
 * Acts as the in-game UI hub. One persistent instance holds the player's panels, tooltips and info
 * dialogs, and turns the static PlayerCharacterHandler events into show, hide and setup calls on
 * them. When the local character is set, each assigned panel is bound to that character's data
 * components, and a floating status bar is attached to the character. Awake also builds a fixed
 * pool of opponent status bars, which attack events fill and reuse. Each frame, Update moves any
 * dragged icon and polls the dialog hotkeys unless chat is taking input. Static helpers let other
 * code query open dialogs and force panel refreshes without holding a reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Calnerex.ChatSystem;
using Calnerex.PoolingSystem;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// The first instance to run Awake becomes Singleton, and every event handler below is reached
    /// only through the subscriptions made there.
    /// </summary>
    public class UIInGameController : MonoBehaviour
    {
        /// <summary>
        /// Set only by the first Awake; later instances destroy themselves, so this keeps pointing
        /// at the first controller for as long as it lives. The static helpers return early or
        /// false while it is null.
        /// </summary>
        public static UIInGameController Singleton { get; protected set; }
        /// <summary>
        /// Used as the parent for dragged icons, and its render mode picks how UpdateDrag maps the
        /// mouse; Awake fills it from the nearest parent Canvas when it is left empty.
        /// </summary>
        public Canvas rootCanvas;
        /// <summary>
        /// Optional parent for the status bars built in Awake; when it is null they keep the
        /// placement Instantiate gave them.
        /// </summary>
        public Transform characterStatusContainer;
        /// <summary>
        /// Cloned once in Awake for the local player's own bar, which OnSetMe later binds and
        /// shows.
        /// </summary>
        public UICharacterStatus playerCharacterStatusPrototype;
        /// <summary>
        /// Cloned showOpponentCharacterStatusAmount times in Awake to form the opponent bar pool.
        /// </summary>
        public UICharacterStatus opponentCharacterStatusPrototype;
        /// <summary>
        /// Read only in OnSetMe to decide whether the player bar becomes active; the bar is built
        /// either way.
        /// </summary>
        public bool showPlayerCharacterStatus;
        /// <summary>
        /// Gate checked first in OnAttackedTarget; when false no opponent bar is shown, although
        /// Awake still builds the pool.
        /// </summary>
        public bool showOpponentCharacterStatus;
        /// <summary>
        /// Copied into each pooled bar's TimingDeactivator.deactivatingTime in Awake, so changing
        /// it afterwards does not affect bars already built.
        /// </summary>
        public float showOpponentCharacterStatusDuration;
        /// <summary>
        /// Pool size for opponent bars; zero or a negative value builds none, so hits show nothing.
        /// With 3, at most three different targets can have bars at once.
        /// </summary>
        public int showOpponentCharacterStatusAmount;
        // Main Dialogs
        public KeyCode showStatusKey = KeyCode.B;
        /// <summary>
        /// Update checks each key independently, so if two fields share a key, both panels toggle
        /// on the same press.
        /// </summary>
        public KeyCode showSkillsKey = KeyCode.K;
        public KeyCode showInventoryKey = KeyCode.I;
        public KeyCode showEquipmentKey = KeyCode.U;
        public KeyCode showCraftKey = KeyCode.T;
        public KeyCode showQuestsKey = KeyCode.Q;
        public KeyCode showShopKey = KeyCode.P;
        /// <summary>
        /// Escape toggles the exit dialog by default; OnMeDead also shows it directly after closing
        /// the other panels.
        /// </summary>
        public KeyCode showExitKey = KeyCode.Escape;
        /// <summary>
        /// Both status and statusHpMp are bound to the same character status in OnSetMe, and each
        /// one has its own static refresh method.
        /// </summary>
        public UICharacterStatus status;
        public UICharacterStatus statusHpMp;
        public UICharacterSkills skills;
        public UICharacterInventory inventory;
        public UICharacterEquipment equipment;
        public UICharacterCrafts crafts;
        public UICharacterQuests quests;
        public UIIAP shop;
        public UIInGameExit exit;
        public UIHotKeysController hotkeys;
        /// <summary>
        /// Showing the item tooltip hides the skill tooltip and vice versa, so only one of those
        /// two is up at a time.
        /// </summary>
        public UIItem itemInfoToolTip;
        public UISkill skillInfoToolTip;
        public UIItemCraft itemCraftInfoToolTip;
        /// <summary>
        /// Besides the tooltip-style use, this dialog backs SelectedItem and SelectItem, which read
        /// it without a null check, so those two expect it to be assigned.
        /// </summary>
        public UIItem itemInfoDialog;
        public UISkill skillInfoDialog;
        public UIItemCraft itemCraftInfoDialog;
        public UINpcDialogController npcDialog;
        public UIItemAmount itemAmount;
        public UIChatController chatController;
        public UIPlayerContextMenu playerContextMenu;
        public UITradeRequest tradeRequest;
        public UITrade trade;
        public UIDuelRequest duelRequest;
        public UIDuel duel;
        public UIItem uiItemPrototype;
        public UISkill uiSkillPrototype;
        public UIItemCraft uiItemCraftPrototype;
        /// <summary>
        /// The pool filled once in Awake. A slot counts as in use while its GameObject is active:
        /// OnAttackedTarget activates slots, and the deactivator components attached in Awake turn
        /// them off again.
        /// </summary>
        protected List<UICharacterStatus> opponentCharacterStatusList = new List<UICharacterStatus>();
        protected UIItem selectedItem;
        protected UISkill selectedSkill;
        protected UIItemCraft selectedItemCraft;
        protected UICharacterStatus playerCharacterStatus;
        /// <summary>
        /// Set by SetupDraggingObject; while it is non-null, UpdateDrag repositions it every frame.
        /// </summary>
        protected RectTransform _currentlyDraggingRectTransform;
        /// <summary>
        /// Returns the info dialog itself while it is visible, else null, so the result reflects
        /// the dialog's visibility rather than a separately stored selection.
        /// </summary>
        public UIItem SelectedItem
        {
            get
            {
                if (itemInfoDialog.IsVisible)
                    return itemInfoDialog;
                return null;
            }
        }
        /// <summary>
        /// Same pattern as SelectedItem, using the skill info dialog.
        /// </summary>
        public UISkill SelectedSkill
        {
            get
            {
                if (skillInfoDialog.IsVisible)
                    return skillInfoDialog;
                return null;
            }
        }
        /// <summary>
        /// Same pattern as SelectedItem, using the item-craft info dialog.
        /// </summary>
        public UIItemCraft SelectedItemCraft
        {
            get
            {
                if (itemCraftInfoDialog.IsVisible)
                    return itemCraftInfoDialog;
                return null;
            }
        }
        /// <summary>
        /// Runs the singleton guard first, then event subscription, then the building of the status
        /// bars; a rejected duplicate does none of the later steps.
        /// </summary>
        protected virtual void Awake()
        {
            // A second controller destroys its own GameObject and returns before subscribing, so
            // each event still reaches exactly one handler.
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            Singleton = this;
            // Keeps the panels, the bar pool and the subscriptions alive across scene loads, which
            // is why ResetScene only closes dialogs instead of rebuilding anything.
            DontDestroyOnLoad(gameObject);
            // Find root canvas
            if (rootCanvas == null)
                rootCanvas = GetComponentInParent<Canvas>();
            // Each handler is removed before it is added, so even if this runs twice on the same
            // instance, every static event calls the handler once, not twice.
            PlayerCharacterHandler.onSetMe -= OnSetMe;
            PlayerCharacterHandler.onSetMe += OnSetMe;
            PlayerCharacterHandler.onMeCloseNpcDialog -= OnCloseNpcTalk;
            PlayerCharacterHandler.onMeCloseNpcDialog += OnCloseNpcTalk;
            PlayerCharacterHandler.onMeNpcTalk -= OnNpcTalk;
            PlayerCharacterHandler.onMeNpcTalk += OnNpcTalk;
            PlayerCharacterHandler.onMeAttackedTarget -= OnAttackedTarget;
            PlayerCharacterHandler.onMeAttackedTarget += OnAttackedTarget;
            PlayerCharacterHandler.onMeDead -= OnMeDead;
            PlayerCharacterHandler.onMeDead += OnMeDead;
            PlayerCharacterHandler.onMeActivePlayer -= OnActivePlayer;
            PlayerCharacterHandler.onMeActivePlayer += OnActivePlayer;
            PlayerCharacterHandler.onMeReceiveTradeRequest -= OnReceiveTradeRequest;
            PlayerCharacterHandler.onMeReceiveTradeRequest += OnReceiveTradeRequest;
            PlayerCharacterHandler.onMeAcceptTrade -= OnAcceptTrade;
            PlayerCharacterHandler.onMeAcceptTrade += OnAcceptTrade;
            PlayerCharacterHandler.onMeDeclineTrade -= OnDeclineTrade;
            PlayerCharacterHandler.onMeDeclineTrade += OnDeclineTrade;
            PlayerCharacterHandler.onMeTradeStateChanged -= OnTradeStateChanged;
            PlayerCharacterHandler.onMeTradeStateChanged += OnTradeStateChanged;
            PlayerCharacterHandler.onMeFinishTrade -= OnFinishTrade;
            PlayerCharacterHandler.onMeFinishTrade += OnFinishTrade;
            PlayerCharacterHandler.onMeReceiveDuelRequest -= OnReceiveDuelRequest;
            PlayerCharacterHandler.onMeReceiveDuelRequest += OnReceiveDuelRequest;
            PlayerCharacterHandler.onMeAcceptDuel -= OnAcceptDuel;
            PlayerCharacterHandler.onMeAcceptDuel += OnAcceptDuel;
            PlayerCharacterHandler.onMeDeclineDuel -= OnDeclineDuel;
            PlayerCharacterHandler.onMeDeclineDuel += OnDeclineDuel;
            PlayerCharacterHandler.onMeFinishDuel -= OnFinishDuel;
            PlayerCharacterHandler.onMeFinishDuel += OnFinishDuel;
            // The player's bar is built hidden. A follow component is added when the prototype
            // lacks one, because OnSetMe fetches it with GetComponent and sets its target without
            // a null check.
            if (playerCharacterStatusPrototype != null)
            {
                playerCharacterStatus = Instantiate(playerCharacterStatusPrototype);
                TranslateUIFollowObject tempTranslateUIFollowObject = playerCharacterStatus.GetComponent<TranslateUIFollowObject>();
                if (tempTranslateUIFollowObject == null)
                    tempTranslateUIFollowObject = playerCharacterStatus.gameObject.AddComponent<TranslateUIFollowObject>();

                playerCharacterStatus.gameObject.SetActive(false);
                if (characterStatusContainer != null)
                {
                    // Passing false keeps the prefab's local layout relative to the container
                    // instead of preserving its world placement, and the scale is then forced back
                    // to one.
                    playerCharacterStatus.transform.SetParent(characterStatusContainer, false);
                    playerCharacterStatus.transform.localScale = Vector3.one;
                }
            }                       
            // Every pooled bar is given follow, death and timer deactivator components here,
            // because OnAttackedTarget fetches all three and uses them directly.
            if (opponentCharacterStatusPrototype != null)
            {
                UICharacterStatus tempOpponentCharacterStatus;
                TranslateUIFollowObject tempTranslateUIFollowObject;
                DeadDeactivator tempDeadDeactivator;
                TimingDeactivator tempTimingDeactivator;
                // The loop runs once per slot; the bars are created inactive, so the list starts
                // with every slot free.
                for (int i = 0; i < showOpponentCharacterStatusAmount; i++)
                {
                    tempOpponentCharacterStatus = Instantiate(opponentCharacterStatusPrototype);
                    tempTranslateUIFollowObject = tempOpponentCharacterStatus.GetComponent<TranslateUIFollowObject>();
                    if (tempTranslateUIFollowObject == null)
                        tempTranslateUIFollowObject = tempOpponentCharacterStatus.gameObject.AddComponent<TranslateUIFollowObject>();
                    tempDeadDeactivator = tempOpponentCharacterStatus.GetComponent<DeadDeactivator>();
                    if (tempDeadDeactivator == null)
                        tempDeadDeactivator = tempOpponentCharacterStatus.gameObject.AddComponent<DeadDeactivator>();
                    tempTimingDeactivator = tempOpponentCharacterStatus.GetComponent<TimingDeactivator>();
                    if (tempTimingDeactivator == null)
                        tempTimingDeactivator = tempOpponentCharacterStatus.gameObject.AddComponent<TimingDeactivator>();
                    // Each bar hides itself after this many seconds through its TimingDeactivator,
                    // which frees the slot for another target.
                    tempTimingDeactivator.deactivatingTime = showOpponentCharacterStatusDuration;
                    tempOpponentCharacterStatus.gameObject.SetActive(false);
                    if (characterStatusContainer != null)
                    {
                        tempOpponentCharacterStatus.transform.SetParent(characterStatusContainer, false);
                        tempOpponentCharacterStatus.transform.localScale = Vector3.one;
                    }
                    opponentCharacterStatusList.Add(tempOpponentCharacterStatus);
                }
            }
        }
        /// <summary>
        /// Mirrors this controller's enabled state onto the on-screen character controller, but
        /// only when that controller exists.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (UIInGameCharacterController.Singleton != null)
                UIInGameCharacterController.ActivateSingleton();
        }
        /// <summary>
        /// Hides the character controller while this UI is disabled, with the same existence check
        /// as OnEnable.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (UIInGameCharacterController.Singleton != null)
                UIInGameCharacterController.DeactivateSingleton();
        }
        /// <summary>
        /// Binds each assigned panel to the matching component of the newly set player; unassigned
        /// panels are skipped, and each panel's previous binding is overwritten.
        /// </summary>
        protected virtual void OnSetMe(PlayerCharacterHandler me)
        {
            if (status != null)
                status.characterStatus = me.Status;
            if (statusHpMp != null)
                statusHpMp.characterStatus = me.Status;
            if (skills != null)
                skills.characterSkills = me.Skills;
            if (inventory != null)
                inventory.characterInventory = me.Inventory;
            if (equipment != null)
                equipment.characterEquipment = me.Equipment;
            if (crafts != null)
                crafts.characterCrafts = me.Crafts;
            if (quests != null)
                quests.characterQuests = me.Quests;
            if (hotkeys != null)
                hotkeys.characterHotKeys = me.HotKeys;
            if (playerCharacterStatus != null)
            {
                // The floating bar follows the player's GameObject, and its visibility comes from
                // showPlayerCharacterStatus at the moment the player is set.
                playerCharacterStatus.characterStatus = me.Status;
                TranslateUIFollowObject tempTranslateUIFollowObject = playerCharacterStatus.GetComponent<TranslateUIFollowObject>();
                tempTranslateUIFollowObject.target = me.gameObject;
                playerCharacterStatus.gameObject.SetActive(showPlayerCharacterStatus);
            }
            // A PlayerMixInputController on the player is optional; without one, the on-screen
            // controls keep the state OnEnable gave them.
            PlayerMixInputController inputController = me.GetComponent<PlayerMixInputController>();
            if (inputController != null)
            {
                // Assignment replaces any handler already stored on that input controller, so this
                // controller becomes its only listener for mode changes.
                inputController.onChangeControllerMode = OnInputMixerChangeControllerMode;
            }
        }
        /// <summary>
        /// KEY_INPUT and BOTH show the on-screen character controls, and POINT_CLICK hides them;
        /// any other mode leaves them unchanged.
        /// </summary>
        protected virtual void OnInputMixerChangeControllerMode(PlayerMixInputController.ControllerMode mode)
        {
            switch (mode)
            {
                case PlayerMixInputController.ControllerMode.KEY_INPUT:
                case PlayerMixInputController.ControllerMode.BOTH:
                    UIInGameCharacterController.ActivateSingleton();
                    break;
                case PlayerMixInputController.ControllerMode.POINT_CLICK:
                    UIInGameCharacterController.DeactivateSingleton();
                    break;
            }
        }
        protected virtual void OnCloseNpcTalk(CharacterHandler me)
        {
            HideNpcDialog();
        }
        protected virtual void OnNpcTalk(CharacterHandler me, int dialogIndex, NpcDialog dialog)
        {
            ShowNpcDialog(dialogIndex, dialog);
        }
        protected virtual void OnAttackedTarget(CharacterHandler me, GameEntity target, int damage)
        {
            // Hits on anything that is not a CharacterHandler, or while opponent bars are off,
            // return without touching the pool.
            if (!showOpponentCharacterStatus || target == null || !(target is CharacterHandler))
                return;
            CharacterHandler opponentCharacter = target as CharacterHandler;
            // The bar already showing this target is found by matching the Status reference among
            // active slots; it is null when the target has no bar yet.
            var shownOpponentCharacterStatus = opponentCharacterStatusList.Find(s => s != null && s.gameObject.activeSelf && s.characterStatus == opponentCharacter.Status);
            // The loop returns after the first matching slot. If every slot is active and none
            // shows this target, the hit shows no bar until a slot is freed.
            for (int i = 0; i < opponentCharacterStatusList.Count; ++i)
            {
                UICharacterStatus opponentCharacterStatus = opponentCharacterStatusList[i];
                if (opponentCharacterStatus != null)
                {
                    // A bar that already shows this same target is reused, else the first free
                    // one, so hitting one enemy repeatedly refreshes its bar rather than taking a
                    // second slot. Example: with 3 slots and bars already on enemies A and B,
                    // hitting A again reuses A's slot, and hitting C takes the third one.
                    if ((shownOpponentCharacterStatus == null && !opponentCharacterStatus.gameObject.activeSelf) || opponentCharacterStatus == shownOpponentCharacterStatus)
                    {
                        opponentCharacterStatus.characterStatus = opponentCharacter.Status;
                        opponentCharacterStatus.gameObject.SetActive(true);
                        TranslateUIFollowObject tempTranslateUIFollowObject = opponentCharacterStatus.GetComponent<TranslateUIFollowObject>();
                        // The follow target and the dead-watch target are set again on every hit,
                        // so a reused free slot tracks its new character rather than the one it
                        // showed before.
                        tempTranslateUIFollowObject.target = opponentCharacter.gameObject;
                        DeadDeactivator tempDeadDeactivator = opponentCharacterStatus.GetComponent<DeadDeactivator>();
                        tempDeadDeactivator.target = target;
                        return;
                    }   
                }
            }
        }
        /// <summary>
        /// Closes the panels CloseAllDialog covers, then shows the exit dialog last so it is the
        /// one left open.
        /// </summary>
        protected virtual void OnMeDead(PlayerCharacterHandler me)
        {
            CloseAllDialog();
            // Show exit dialog
            if (exit != null)
                exit.Show();
        }
        /// <summary>
        /// The target is cast with as, so the context menu receives null when the activated entity
        /// is not a player character.
        /// </summary>
        protected virtual void OnActivePlayer(PlayerCharacterHandler me, GameEntity target)
        {
            if (playerContextMenu != null)
            {
                playerContextMenu.Setup(target as PlayerCharacterHandler);
                playerContextMenu.Show();
            }
        }
        /// <summary>
        /// The request window is set up with the requesting player, using the same cast as
        /// OnActivePlayer.
        /// </summary>
        protected virtual void OnReceiveTradeRequest(PlayerCharacterHandler me, GameEntity target)
        {
            if (tradeRequest != null)
            {
                tradeRequest.Setup(target as PlayerCharacterHandler);
                tradeRequest.Show();
            }
        }
        /// <summary>
        /// The trade window is set up without arguments, so it takes its data from elsewhere rather
        /// than from the target passed here.
        /// </summary>
        protected virtual void OnAcceptTrade(PlayerCharacterHandler me, GameEntity target)
        {
            if (trade != null)
            {
                trade.Setup();
                trade.Show();
            }
        }
        /// <summary>
        /// A decline hides both the request and the trade window, so whichever stage was on screen
        /// is closed.
        /// </summary>
        protected virtual void OnDeclineTrade(PlayerCharacterHandler me)
        {
            if (tradeRequest != null)
                tradeRequest.Hide();
            if (trade != null)
                trade.Hide();
        }
        /// <summary>
        /// isOpponent routes the state to the other player's side of the trade window and otherwise
        /// to the local player's side; the value is passed through unchanged.
        /// </summary>
        protected virtual void OnTradeStateChanged(PlayerCharacterHandler me, bool isOpponent, short state)
        {
            if (trade != null)
            {
                if (!isOpponent)
                {
                    trade.SetCurrentPlayerTradeState(state);
                    return;
                }
                trade.SetTargetPlayerTradeState(state);
            }
        }
        /// <summary>
        /// Finishing hides the request window but calls Finish on the trade window instead of Hide,
        /// leaving its closing behaviour to UITrade.
        /// </summary>
        protected virtual void OnFinishTrade(PlayerCharacterHandler me)
        {
            if (tradeRequest != null)
                tradeRequest.Hide();
            if (trade != null)
                trade.Finish();
        }
        /// <summary>
        /// Handled the same way as a trade request, but through the duel request window.
        /// </summary>
        protected virtual void OnReceiveDuelRequest(PlayerCharacterHandler me, GameEntity target)
        {
            if (duelRequest != null)
            {
                duelRequest.Setup(target as PlayerCharacterHandler);
                duelRequest.Show();
            }
        }
        protected virtual void OnAcceptDuel(PlayerCharacterHandler me, GameEntity target)
        {
            if (duel != null)
            {
                duel.Setup();
                duel.Show();
            }
        }
        /// <summary>
        /// Closes both duel windows, as a declined trade does.
        /// </summary>
        protected virtual void OnDeclineDuel(PlayerCharacterHandler me)
        {
            if (duelRequest != null)
                duelRequest.Hide();
            if (duel != null)
                duel.Hide();
        }
        /// <summary>
        /// The duel result code is handed to duel.Finish unchanged.
        /// </summary>
        protected virtual void OnFinishDuel(PlayerCharacterHandler me, short duelResult)
        {
            if (duelRequest != null)
                duelRequest.Hide();
            if (duel != null)
                duel.Finish(duelResult);
        }
        /// <summary>
        /// The drag update runs before the chat check, so a dragged icon keeps following the mouse
        /// even while chat has focus.
        /// </summary>
        protected virtual void Update()
        {
            UpdateDrag();
            // Player can't use game controller's input if chat message input is selected
            if (chatController != null)
            {
                if (chatController.IsMessageInputSelect())
                    return;
                // The frame in which a chat enter key is pressed is skipped as well, so a key that
                // also serves as a hotkey does not toggle a panel while it opens or sends chat.
                if (UnityUtils.IsAnyKeyDown(chatController.enterKeys))
                    return;
            }
            // Hotkeys for show/hide dialogs
            if (Input.GetKeyDown(showStatusKey))
                ToggleStatusDialog();
            // These checks are not else-if, so several panels can toggle in the same frame.
            if (Input.GetKeyDown(showEquipmentKey))
                ToggleEquipmentDialog();
            if (Input.GetKeyDown(showCraftKey))
                ToggleCraftsDialog();
            if (Input.GetKeyDown(showSkillsKey))
                ToggleSkillsDialog();
            if (Input.GetKeyDown(showInventoryKey))
                ToggleInventoryDialog();
            if (Input.GetKeyDown(showQuestsKey))
                ToggleQuestsDialog();
            if (Input.GetKeyDown(showShopKey))
                ToggleShopDialog();
            if (Input.GetKeyDown(showExitKey))
                ToggleExitDialog();
        }
        public virtual void UpdateDrag()
        {
            if (_currentlyDraggingRectTransform == null)
                return;

            // For a ScreenSpaceCamera canvas, the position is written in anchored coordinates
            // measured down from the top edge.
            if (rootCanvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                // Set world position to the mouse position
                Vector3 mousePosition = Input.mousePosition;
                // Mouse coordinates start at the bottom-left, so subtracting the screen height
                // turns y into a distance below the top. On a 1080-pixel-high screen, a mouse at
                // (200, 900) gives (200, -180); this matches the pointer when the icon is anchored
                // at the canvas's top-left with unit scale.
                mousePosition.y -= Screen.height;
                _currentlyDraggingRectTransform.anchoredPosition = mousePosition;
            }
            else
            {
                // Just set world position to the mouse position
                _currentlyDraggingRectTransform.position = Input.mousePosition;
            }
        }
        /// <summary>
        /// Because the controller survives scene loads, a reset only hides dialogs; bindings, the
        /// bar pool and subscriptions stay as they are.
        /// </summary>
        public virtual void ResetScene()
        {
            CloseAllDialog();
        }
        /// <summary>
        /// Hides the main panels, tooltips, info dialogs, NPC dialog and amount prompt; the trade,
        /// duel, request windows and the context menu are left as they are.
        /// </summary>
        public virtual void CloseAllDialog()
        {
            if (status != null)
                status.Hide();            
            if (equipment != null)
                equipment.Hide();
            if (crafts != null)
                crafts.Hide();
            if (skills != null)
                skills.Hide();
            if (inventory != null)
                inventory.Hide();
            if (quests != null)
                quests.Hide();
            if (exit != null)
                exit.Hide();
            if (npcDialog != null)
                npcDialog.Hide();
            if (itemAmount != null)
                itemAmount.Hide();
            if (itemInfoToolTip != null)
                itemInfoToolTip.Hide();
            if (skillInfoToolTip != null)
                skillInfoToolTip.Hide();
            if (itemInfoDialog != null)
                itemInfoDialog.Hide();
            if (skillInfoDialog != null)
                skillInfoDialog.Hide();
            if (shop != null)
                shop.Hide();
            if (itemCraftInfoToolTip != null)
                itemCraftInfoToolTip.Hide();
            if (itemCraftInfoDialog != null)
                itemCraftInfoDialog.Hide();
        }
        /// <summary>
        /// The tooltip is placed at the hovered element's world position, and its item data is
        /// copied from that element before it is shown.
        /// </summary>
        public virtual void ShowItemInfoToolTip(UIItem item)
        {
            HideSkillInfoToolTip();
            if (itemInfoToolTip != null)
            {
                itemInfoToolTip.transform.position = item.transform.position;
                itemInfoToolTip.characterItem = item.characterItem;
                itemInfoToolTip.Show();
            }
        }
        public virtual void HideItemInfoToolTip()
        {
            if (itemInfoToolTip != null)
                itemInfoToolTip.Hide();
        }
        /// <summary>
        /// Mirrors ShowItemInfoToolTip: it hides the item tooltip first, then positions and fills
        /// the skill tooltip.
        /// </summary>
        public virtual void ShowSkillInfoToolTip(UISkill skill)
        {
            HideItemInfoToolTip();
            if (skillInfoToolTip != null)
            {
                skillInfoToolTip.transform.position = skill.transform.position;
                skillInfoToolTip.characterSkill = skill.characterSkill;
                skillInfoToolTip.Show();
            }
        }
        public virtual void HideSkillInfoToolTip()
        {
            if (skillInfoToolTip != null)
                skillInfoToolTip.Hide();
        }
        /// <summary>
        /// Hides the skill tooltip before it positions the craft tooltip on the source element and
        /// copies its craft data.
        /// </summary>
        public virtual void ShowItemCraftInfoToolTip(UIItemCraft itemCraft)
        {
            HideSkillInfoToolTip();
            if (itemCraftInfoToolTip != null)
            {
                itemCraftInfoToolTip.transform.position = itemCraft.transform.position;
                itemCraftInfoToolTip.characterItemCraft = itemCraft.characterItemCraft;
                itemCraftInfoToolTip.Show();
            }
        }
        public virtual void HideItemCraftInfoToolTip()
        {
            if (itemCraftInfoToolTip != null)
                itemCraftInfoToolTip.Hide();
        }
        /// <summary>
        /// The info dialogs follow the tooltip pattern: showing the item dialog hides the skill
        /// dialog, and the dialog is moved onto the source element.
        /// </summary>
        public virtual void ShowItemInfoDialog(UIItem item)
        {
            HideSkillInfoDialog();
            if (itemInfoDialog != null)
            {
                itemInfoDialog.transform.position = item.transform.position;
                itemInfoDialog.characterItem = item.characterItem;
                itemInfoDialog.Show();
            }
        }
        public virtual void HideItemInfoDialog()
        {
            if (itemInfoDialog != null)
                itemInfoDialog.Hide();
        }
        public virtual void ShowSkillInfoDialog(UISkill skill)
        {
            HideItemInfoDialog();
            if (skillInfoDialog != null)
            {
                skillInfoDialog.transform.position = skill.transform.position;
                skillInfoDialog.characterSkill = skill.characterSkill;
                skillInfoDialog.Show();
            }
        }
        public virtual void HideSkillInfoDialog()
        {
            if (skillInfoDialog != null)
                skillInfoDialog.Hide();
        }
        /// <summary>
        /// Every dialog CloseAllDialog covers is hidden first, including any earlier NPC dialog,
        /// then the new one is set up with the given index and shown.
        /// </summary>
        public virtual void ShowNpcDialog(int dialogIndex, NpcDialog dialog)
        {
            CloseAllDialog();
            if (npcDialog != null)
            {
                npcDialog.Setup(dialogIndex, dialog);
                npcDialog.Show();
            }
        }
        public virtual void HideNpcDialog()
        {
            if (npcDialog != null)
                npcDialog.Hide();
        }
        /// <summary>
        /// The callback is replaced on every call, and the default null clears a callback left by
        /// an earlier caller, so it cannot fire for this item.
        /// </summary>
        public virtual void ShowItemAmount(CharacterItem item, UIItemAmount.OnEnterAmountEvent onEnterAmount = null)
        {
            if (itemAmount != null)
            {
                itemAmount.onEnterAmount = onEnterAmount;
                itemAmount.Show(item);
            }
        }
        public virtual void HideItemAmount()
        {
            if (itemAmount != null)
                itemAmount.Hide();
        }
        /// <summary>
        /// Each toggle does nothing when its panel is unassigned; the hotkeys in Update call these
        /// methods.
        /// </summary>
        public virtual void ToggleStatusDialog()
        {
            if (status != null)
                status.ToggleVisible();
        }
        public virtual void ToggleEquipmentDialog()
        {
            if (equipment != null)
                equipment.ToggleVisible();
        }
        public virtual void ToggleCraftsDialog()
        {
            if (crafts != null)
                crafts.ToggleVisible();
        }
        public virtual void ToggleSkillsDialog()
        {
            if (skills != null)
                skills.ToggleVisible();
        }
        public virtual void ToggleInventoryDialog()
        {
            if (inventory != null)
                inventory.ToggleVisible();
        }
        public virtual void ToggleQuestsDialog()
        {
            if (quests != null)
                quests.ToggleVisible();
        }
        public virtual void ToggleShopDialog()
        {
            if (shop != null)
                shop.ToggleVisible();
        }
        public virtual void ToggleExitDialog()
        {
            if (exit != null)
                exit.ToggleVisible();
        }
        /// <summary>
        /// All three info dialogs are hidden first, then the item dialog is filled and shown in
        /// place; unlike ShowItemInfoDialog, it is not moved to a source element.
        /// </summary>
        public virtual void SelectItem(CharacterItem item)
        {
            DestroySelectedIcon();
            itemInfoDialog.characterItem = item;
            itemInfoDialog.Show();
        }
        /// <summary>
        /// Same as SelectItem, for the skill info dialog.
        /// </summary>
        public virtual void SelectSkill(CharacterSkill skill)
        {
            DestroySelectedIcon();
            skillInfoDialog.characterSkill = skill;
            skillInfoDialog.Show();
        }
        /// <summary>
        /// Same as SelectItem, for the item-craft info dialog.
        /// </summary>
        public virtual void SelectItemCraft(CharacterItemCraft itemCraft)
        {
            DestroySelectedIcon();
            itemCraftInfoDialog.characterItemCraft = itemCraft;
            itemCraftInfoDialog.Show();
        }
        /// <summary>
        /// The icon is moved under the canvas root and its local transform is reset, which leaves
        /// it at the canvas origin until the next UpdateDrag puts it under the mouse. Storing it in
        /// _currentlyDraggingRectTransform is what starts the per-frame drag.
        /// </summary>
        protected virtual void SetupDraggingObject(RectTransform iconTransform)
        {
            iconTransform.SetParent(rootCanvas.transform);
            iconTransform.localPosition = Vector3.zero;
            iconTransform.transform.localScale = Vector3.one;
            iconTransform.transform.localEulerAngles = Vector3.zero;
            iconTransform.gameObject.SetActive(true);
            iconTransform.gameObject.DisableUIBlockRaycasts();
            _currentlyDraggingRectTransform = iconTransform;
        }
        /// <summary>
        /// Despite its name, this destroys nothing: it only hides the three info dialogs, and the
        /// Select methods rely on that before they show one.
        /// </summary>
        public virtual void DestroySelectedIcon()
        {
            if (itemInfoDialog != null)
                itemInfoDialog.Hide();
            if (skillInfoDialog != null)
                skillInfoDialog.Hide();
            if (itemCraftInfoDialog != null)
                itemCraftInfoDialog.Hide();
        }
        /// <summary>
        /// Returns false when no controller exists; otherwise the or-chain stops at the first
        /// listed panel that is assigned and visible.
        /// </summary>
        public static bool IsAnyDialogOpened()
        {
            if (Singleton != null && (
                (Singleton.status != null && Singleton.status.IsVisible) ||
                (Singleton.equipment != null && Singleton.equipment.IsVisible) ||
                (Singleton.crafts != null && Singleton.crafts.IsVisible) ||
                (Singleton.skills != null && Singleton.skills.IsVisible) ||
                (Singleton.inventory != null && Singleton.inventory.IsVisible) ||
                (Singleton.quests != null && Singleton.quests.IsVisible) ||
                (Singleton.shop != null && Singleton.shop.IsVisible) ||
                (Singleton.exit != null && Singleton.exit.IsVisible) ||
                (Singleton.itemInfoDialog != null && Singleton.itemInfoDialog.IsVisible) ||
                (Singleton.skillInfoDialog != null && Singleton.skillInfoDialog.IsVisible) ||
                (Singleton.itemCraftInfoDialog != null && Singleton.itemCraftInfoDialog.IsVisible) ||
                (Singleton.npcDialog != null && Singleton.npcDialog.IsVisible) ||
                (Singleton.selectedItem != null && Singleton.selectedItem.IsVisible) ||
                (Singleton.selectedSkill != null && Singleton.selectedSkill.IsVisible) ||
                (Singleton.selectedItemCraft != null && Singleton.selectedItemCraft.IsVisible) ||
                (Singleton.playerContextMenu != null && Singleton.playerContextMenu.IsVisible) ||
                (Singleton.tradeRequest != null && Singleton.tradeRequest.IsVisible) ||
                (Singleton.trade != null && Singleton.trade.IsVisible) ||
                (Singleton.duelRequest != null && Singleton.duelRequest.IsVisible)))
                return true;
            return false;
        }
        /// <summary>
        /// Static wrapper that returns false when there is no controller or no chat controller, so
        /// callers need no null checks.
        /// </summary>
        public static bool IsChatMessageInputSelect()
        {
            if (Singleton != null && Singleton.chatController != null)
                return Singleton.chatController.IsMessageInputSelect();
            return false;
        }
        /// <summary>
        /// The static refresh helpers do nothing when there is no controller or the matching panel
        /// is unassigned; otherwise they force that panel to redraw from its bound data.
        /// </summary>
        public static void UpdateCharacterStatus()
        {
            if (Singleton == null) { return; }
            if (Singleton.status != null)
            {
                // Refresh HP/MP/Exp
                Singleton.status.ForceUpdate();
            }
        }
        /// <summary>
        /// statusHpMp is refreshed separately from status, so code that changes HP or MP has to
        /// call both methods to update both displays.
        /// </summary>
        public static void UpdateCharacterStatusHpMp()
        {
            if (Singleton == null) { return; }
            if (Singleton.statusHpMp != null)
            {
                // Refresh HP/MP/Exp
                Singleton.statusHpMp.ForceUpdate();
            }
        }
        public static void UpdateCharacterEquipment()
        {
            if (Singleton == null) { return; }
            if (Singleton.equipment != null)
            {
                Singleton.equipment.ForceUpdate();
            }
        }
        public static void UpdateCharacterCrafts()
        {
            if (Singleton == null) { return; }
            if (Singleton.crafts != null)
            {
                Singleton.crafts.ForceUpdate();
            }
        }
        public static void UpdateCharacterSkills()
        {
            if (Singleton == null) { return; }
            if (Singleton.skills != null)
            {
                Singleton.skills.ForceUpdate();
            }
        }
        public static void UpdateCharacterInventory()
        {
            if (Singleton == null) { return; }
            if (Singleton.inventory != null)
            {
                Singleton.inventory.ForceUpdate();
            }
        }
        public static void UpdateCharacterQuests()
        {
            if (Singleton == null) { return; }
            if (Singleton.quests != null)
            {
                Singleton.quests.ForceUpdate();
            }
        }
    }
}
