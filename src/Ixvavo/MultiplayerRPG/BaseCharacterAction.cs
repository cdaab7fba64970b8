/*
 * Shared timing for character actions. A subclass starts an action through StartAction, which
 * clears old data and stamps the start time, then sets its own durations and IsDoingAction. Every
 * Update measures server time since that stamp, calls ExecuteActionLogic once the execute duration
 * passes, and clears the action once the total duration passes. A subclass can set
 * isContinueActionExecuteNextTime inside its logic to keep the action open for a further execute
 * step.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Sync messages go on the unreliable channel at a 0.1 second interval, matching
    /// GetNetworkChannel.
    /// </summary>
    [NetworkSettings(channel = GlobalNetworkManager.ChannelUnreliable, sendInterval = 0.1f)]
    public abstract class BaseCharacterAction : CharacterComponent
    {
        public bool isActionFreezeMovement = false;

        protected bool isActionExecuted;
        protected bool isContinueActionExecuteNextTime;
        protected float actionExecuteDuration;
        protected float totalActionDuration;
        /// <summary>
        /// Holds the server time at which the current phase started; elapsed time is ServerTime
        /// minus this value.
        /// </summary>
        protected float actionTimeElapsed;

        public abstract bool RequestAction();
        public abstract void ExecuteActionLogic();

        public bool IsDoingAction { get; protected set; }

        public bool IsActionExecuted
        {
            get { return isActionExecuted; }
            protected set { isActionExecuted = value; }
        }

        public bool IsContinueActionExecuteNextTime
        {
            get { return isContinueActionExecuteNextTime; }
            protected set { isContinueActionExecuteNextTime = value; }
        }

        /// <summary>
        /// Clamped to the total: an execute duration of 0.8 with a total of 0.5 reads as 0.5, so
        /// the execute step is reached before the clear step.
        /// </summary>
        public float ActionExecuteDuration
        {
            get
            {
                // If an execute duration more than total duration, return total duration
                if (actionExecuteDuration >= totalActionDuration)
                    return totalActionDuration;
                // Otherwise, return normal execute duration
                return actionExecuteDuration;
            }
            protected set { actionExecuteDuration = value; }
        }

        public float TotalActionDuration
        {
            get { return totalActionDuration; }
            protected set { totalActionDuration = value; }
        }

        public float ActionTimeElapsed
        {
            get
            {
                return actionTimeElapsed;
            }
            protected set {
                actionTimeElapsed = value;
            }
        }

        protected virtual void Update()
        {
            UpdateAction();
        }

        public virtual void UpdateAction()
        {
            if (!IsDoingAction)
                return;

            // Example: started at server time 10 with execute 0.3 and total 1.0, the logic runs on
            // the first update at or after 10.3 and the action clears at or after 11.0; because of
            // the else, an update that executes never also clears, so execution comes first even
            // when both times have passed.
            if (GameNetworkManager.ServerTime - ActionTimeElapsed >= ActionExecuteDuration && !IsActionExecuted)
            {
                ExecuteAction();
            }
            else if (GameNetworkManager.ServerTime - ActionTimeElapsed >= totalActionDuration)
            {
                ClearActionData();
                // ClearActionData leaves the executed and continue flags alone, so they are reset
                // here when the action ends.
                IsActionExecuted = false;
                isContinueActionExecuteNextTime = false;
                IsDoingAction = false;
            }
        }

        /// <summary>
        /// Returns false while an action runs; otherwise it clears data, which also stamps the
        /// start time, and returns true without setting IsDoingAction, which the caller does.
        /// </summary>
        public virtual bool StartAction()
        {
            if (!IsDoingAction)
            {
                ClearActionData();
                return true;
            }
            return false;
        }

        public virtual void ExecuteAction()
        {
            if (!IsDoingAction || IsActionExecuted)
                return;

            ExecuteActionLogic();

            // If the logic asked to continue, the action stays unexecuted and the flag is
            // consumed, so UpdateAction runs the logic again once the new execute duration passes.
            if (!isContinueActionExecuteNextTime)
                IsActionExecuted = true;
            else
                isContinueActionExecuteNextTime = false;
        }

        public virtual void EndAction()
        {
            if (!IsDoingAction)
                return;
            // Cancel action: marked as executed, so UpdateAction ends it without running its logic
            IsActionExecuted = true;
            // Moving the start stamp back by the total makes elapsed time equal the total, so the
            // UpdateAction call below reaches the clear branch at once.
            ActionTimeElapsed = GameNetworkManager.ServerTime - totalActionDuration;
            UpdateAction();
        }

        /// <summary>
        /// Subclasses extend this and call it first; it does not touch the execute duration or the
        /// executed flag, which DoAttack and DoCastSkill set after StartAction.
        /// </summary>
        public virtual void ClearActionData()
        {
            Handler.currentTarget = null;
            isActionFreezeMovement = false;
            IsDoingAction = false;
            TotalActionDuration = 0f;
            ActionTimeElapsed = GameNetworkManager.ServerTime;
        }

        public override int GetNetworkChannel()
        {
            return GlobalNetworkManager.ChannelUnreliable;
        }
    }
}
