/*
 * Drives the player-controlled character on top of the shared character base. It binds the
 * character to its hotkey, quest, NPC-talk, trade and duel components, and to static events that
 * other code can subscribe to. Awake caches the sibling components once, and the accessor
 * properties then return the cached references. When the local client's instance starts, SetMe
 * stores it in the static Me, wires input, motor and the free-look camera, and calls the server.
 * ActivePlayer and ActivePlayerOrNpc pick a nearby player or fall back to NPC talk. Death and
 * server-side disconnect unwind open dialogs, trades and duels.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.Cameras;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// RequireComponent makes Unity add these five components next to this one, which is what lets
    /// the Init methods below count on GetComponent finding them.
    /// </summary>
    [RequireComponent(typeof(PlayerNpcTalkHandler))]
    [RequireComponent(typeof(PlayerTradeHandler))]
    [RequireComponent(typeof(CharacterHotKeys))]
    [RequireComponent(typeof(CharacterQuests))]
    [RequireComponent(typeof(PlayerDuelHandler))]
    public class PlayerCharacterHandler : CharacterHandler, ICharacterIdentity
    {
        public delegate void GeneralEvent(PlayerCharacterHandler characterHandler);
        public delegate void NpcTalkEvent(PlayerCharacterHandler characterHandler, int dialogIndex, NpcDialog dialog);
        public delegate void PositioningEvent(PlayerCharacterHandler characterHandler, Vector3 position);
        public delegate void ActivePlayerEvent(PlayerCharacterHandler characterHandler, GameEntity target);
        public delegate void AttackTargetEvent(PlayerCharacterHandler characterHandler, GameEntity target, int damage);
        public delegate void PlayerTradeStateChange(PlayerCharacterHandler characterHandler, bool isOpponent, short state);
        public delegate void PlayerDuelResultEvent(PlayerCharacterHandler characterHandler, short result);

        /// <summary>
        /// These static delegates are shared by every instance. The ones raised in this class fire
        /// only for the local player's instance, because each call site first checks isLocalPlayer
        /// or IsPassControlCondition.
        /// </summary>
        public static GeneralEvent onSetMe;
        public static GeneralEvent onMeDead;
        public static GeneralEvent onMeSpawn;

        public static AttackTargetEvent onMeAttackedTarget;

        public static NpcTalkEvent onMeNpcTalk;
        public static GeneralEvent onMeCloseNpcDialog;
        public static ActivePlayerEvent onMeActivePlayer;

        public static ActivePlayerEvent onMeReceiveTradeRequest;
        public static ActivePlayerEvent onMeAcceptTrade;
        public static GeneralEvent onMeDeclineTrade;
        public static PlayerTradeStateChange onMeTradeStateChanged;
        public static GeneralEvent onMeFinishTrade;

        public static ActivePlayerEvent onMeReceiveDuelRequest;
        public static ActivePlayerEvent onMeAcceptDuel;
        public static GeneralEvent onMeDeclineDuel;
        public static PlayerDuelResultEvent onMeFinishDuel;

        /// <summary>
        /// In this class only SetMe assigns this, on the owning client. It stays null on a server
        /// with no local player, and on a client until OnStartLocalPlayer runs.
        /// </summary>
        public static PlayerCharacterHandler Me { get; protected set; }
        /// <summary>
        /// As a SyncVar, the server's value is replicated to clients. A write made through
        /// CharacterId on a client is not sent back to the server.
        /// </summary>
        [SyncVar]
        public string characterId;
        [SyncVar]
        public string playerId;

        public string CharacterId
        {
            get { return characterId; }
            set { characterId = value; }
        }

        public string PlayerId
        {
            get { return playerId; }
            set { playerId = value; }
        }
        /// <summary>
        /// Holds the last player chosen by ActivePlayer. Only ClearActivePlayer resets it, and
        /// OnDead calls that for non-local instances.
        /// </summary>
        public PlayerCharacterHandler TargetActivePlayer { get; protected set; }

        protected CharacterHotKeys characterHotKeys;
        /// <summary>
        /// Each accessor calls its Init method first, so a caller that runs before this object's
        /// Awake still gets the component. After Awake, the Init call returns at once.
        /// </summary>
        public CharacterHotKeys HotKeys
        {
            get
            {
                InitCharacterHotKeys();
                return characterHotKeys;
            }
        }

        protected CharacterQuests characterQuests;
        public CharacterQuests Quests
        {
            get
            {
                InitCharacterQuests();
                return characterQuests;
            }
        }

        protected PlayerNpcTalkHandler npcTalkHandler;
        public PlayerNpcTalkHandler NpcTalkHandler
        {
            get
            {
                InitNpcTalkHandler();
                return npcTalkHandler;
            }
        }

        protected PlayerTradeHandler tradeHandler;
        public PlayerTradeHandler TradeHandler
        {
            get
            {
                InitTradeHandler();
                return tradeHandler;
            }
        }

        protected PlayerDuelHandler duelHandler;
        public PlayerDuelHandler DuelHandler
        {
            get
            {
                InitDuelHandler();
                return duelHandler;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The flag is lowered so the Init calls below do their lookups, then raised so later
            // Init calls from the accessors skip them.
            isInitComponents = false;
            InitCharacterHotKeys();
            InitCharacterQuests();
            InitNpcTalkHandler();
            InitTradeHandler();
            InitDuelHandler();
            isInitComponents = true;
        }

        protected void InitCharacterHotKeys()
        {
            if (isInitComponents)
                return;
            if (characterHotKeys == null)
                characterHotKeys = GetComponent<CharacterHotKeys>();
        }

        protected void InitCharacterQuests()
        {
            if (isInitComponents)
                return;
            if (characterQuests == null)
                characterQuests = GetComponent<CharacterQuests>();
        }

        protected void InitNpcTalkHandler()
        {
            if (isInitComponents)
                return;
            if (npcTalkHandler == null)
                npcTalkHandler = GetComponent<PlayerNpcTalkHandler>();
        }

        protected void InitTradeHandler()
        {
            if (isInitComponents)
                return;
            if (tradeHandler == null)
                tradeHandler = GetComponent<PlayerTradeHandler>();
        }

        protected void InitDuelHandler()
        {
            if (isInitComponents)
                return;
            if (duelHandler == null)
                duelHandler = GetComponent<PlayerDuelHandler>();
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            SetMe();
        }

        protected void SetMe()
        {
            // Only the owning client's instance becomes Me. Remote copies and server-only
            // instances stop here.
            if (!isLocalPlayer)
                return;
            Me = this;
            if (onSetMe != null)
                onSetMe(this);

            // InputController returns the inputController field, filling it by GetComponent when
            // empty, so the component added here is the one that Init is called on next.
            if (InputController == null)
                inputController = gameObject.AddComponent<PlayerKeyInputController>();

            InputController.Init(this);
            // Input and motor follow disableMovements, so a character with movement disabled still
            // gets a wired controller, but a switched-off one.
            InputController.enabled = !disableMovements;
            if (Motor != null)
                Motor.enabled = !disableMovements;

            // The camera is snapped to the character's position as well as given it as a target,
            // rather than left where it was.
            FreeLookCam.Singleton.SetTarget(transform);
            FreeLookCam.Singleton.transform.position = transform.position;

            // Cmd to server that client just instantiated
            CmdCheckForNewCharacter();
        }

        public void ActivePlayer()
        {
            // Only colliders on the Character layer within Config.playerActiveDistance count. The
            // character's own collider is skipped below by comparing against this.
            var hitColliders = Physics.OverlapSphere(transform.position, GlobalNetworkManager.Config.playerActiveDistance, LayerMask.GetMask("Character"));
            foreach (var hitCollider in hitColliders)
            {
                if (hitCollider == null)
                    continue;
                var playerCharacter = hitCollider.GetComponent<PlayerCharacterHandler>();
                if (playerCharacter == null || playerCharacter == this)
                    continue;
                // Each remaining player goes through the overload, which applies its own gates.
                // With several players in range, TargetActivePlayer ends as the last one that
                // passed them.
                ActivePlayer(playerCharacter);
            }
        }

        public void ActivePlayer(PlayerCharacterHandler target)
        {
            // Nothing happens while an earlier action can't repeat or hasn't ended, and, in the
            // next check, unless this is the local player.
            if (!CanRepeatAction() || !IsLastActionEnd())
                return;

            if (!IsPassControlCondition())
                return;

            if (target != null)
            {
                // Listeners are called before TargetActivePlayer changes, so they can still read
                // the previous target.
                if (onMeActivePlayer != null)
                    onMeActivePlayer(this, target);
                TargetActivePlayer = target;
            }
        }

        public void ActivePlayerOrNpc()
        {
            ActivePlayer();
            // ActivePlayer never resets TargetActivePlayer, so a target left from an earlier call
            // keeps this from reaching NPC talk until ClearActivePlayer runs.
            if (TargetActivePlayer == null)
            {
                NpcTalkHandler.NpcTalk();
            }
        }

        public void ClearActivePlayer()
        {
            TargetActivePlayer = null;
        }

        public override bool IsPassControlCondition()
        {
            // Limits the control checks used by ActivePlayer(target) to the instance owned by this
            // client.
            return isLocalPlayer;
        }

        protected override void OnSpawn(Vector3 position)
        {
            base.OnSpawn(position);
            if (isLocalPlayer)
            {
                if (onMeSpawn != null)
                    onMeSpawn(this);
            }
        }

        protected override void OnDead()
        {
            base.OnDead();
            // The local player only raises onMeDead. Other instances close their NPC dialog, end
            // any trade, then drop the chosen player.
            if (isLocalPlayer)
            {
                if (onMeDead != null)
                    onMeDead(this);
            }
            else
            {
                if (NpcTalkHandler.TargetNpcTalk != null)
                    NpcTalkHandler.DoCloseNpcDialog();
                if (TradeHandler.TargetTradeHandler != null)
                {
                    // Both sides of the trade are declined, the partner first, so neither is left
                    // waiting on the other.
                    TradeHandler.TargetTradeHandler.DoDeclineTrade();
                    TradeHandler.DoDeclineTrade();
                }
                ClearActivePlayer();
            }
        }

        public override void AttackedTarget(GameEntity target, int damage)
        {
            base.AttackedTarget(target, damage);
            // Only the local player's hits reach onMeAttackedTarget, after the base handling has
            // run.
            if (isLocalPlayer && onMeAttackedTarget != null)
                onMeAttackedTarget(this, target, damage);
        }

        public bool IsPassActivePlayerConditions(PlayerCharacterHandler player)
        {
            // Fails for a null player or when either side is dead; no distance is checked here.
            if (player == null || IsDead() || player.IsDead())
                return false;
            return true;
        }

        public bool IsPassActivePlayerConditions(NetworkInstanceId targetNetId, out PlayerCharacterHandler player)
        {
            // player is cleared first, so it is null when this returns false because this
            // character is dead.
            player = null;
            if (IsDead())
                return false;
            // After a successful lookup, the found player is still handed back through player even
            // when the conditions then fail.
            if (!UnityUtils.TryGetByNetId(targetNetId, out player) || !IsPassActivePlayerConditions(player))
                return false;
            return true;
        }

        /// <summary>
        /// This will be called on the server
        /// </summary>
        public void ServerDisconnect()
        {
            // Finishing the partner's trade and giving the partner's duel handler DuelResultWin
            // closes both sessions from the side still connected. Each step is skipped when its
            // handler or partner is null.
            if (TradeHandler != null && TradeHandler.TargetTradeHandler != null)
                TradeHandler.TargetTradeHandler.Finish();
            if (DuelHandler != null && DuelHandler.TargetDuelHandler != null)
                DuelHandler.TargetDuelHandler.Finish(PlayerDuelHandler.DuelResultWin);
        }
    }
}
