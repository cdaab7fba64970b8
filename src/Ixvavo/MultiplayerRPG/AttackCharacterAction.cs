/*
 * Runs a character's basic attack as a timed action. RequestAction picks the attacking weapon's
 * action id and equipped slot, plays the attack at once on a non-server local player, and sends a
 * command so the server repeats it. The server commands ignore the sent id and slot and recompute
 * them with GetServerAttackData before calling DoAttack, which starts the base timer, sets
 * durations and plays animations. When the base class timer reaches the execute point,
 * ExecuteActionLogic runs ExecuteAttack, which on the server spawns weapon damage for the slot
 * stored by DoAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class AttackCharacterAction : BaseCharacterAction
    {
        /// <summary>
        /// Slot chosen when the attack started; ExecuteAttack reads the weapon from this slot at
        /// the execute point rather than the weapon held at request time, and ClearActionData
        /// resets it to None.
        /// </summary>
        protected ItemData.EquipablePosition actionAttackEquippedPosition;

        public AttackCharacterAction() { }

        public override bool RequestAction()
        {
            return RequestAction(null);
        }

        /// <summary>
        /// Returns false only when an action is already running or the handler has no data;
        /// otherwise it returns true once the server request is sent, even though the server's
        /// DoAttack may still decline to start if an action is running there.
        /// </summary>
        public bool RequestAction(CharacterHandler target)
        {
            // If doing any action, return fail
            if (IsDoingAction || Handler.Data == null)
                return false;

            // Local player play actions with spawned objects
            CharacterItem weapon;
            int actionId;
            ItemData.EquipablePosition equippedPosition = ItemData.EquipablePosition.None;
            // actionId is an out argument, so it is always assigned; when no attacking weapon is
            // found the slot stays None.
            if (Handler.Equipment.GetAttackingWeapon(out weapon, out actionId))
                equippedPosition = weapon.EquippedPosition;
            // A remote client predicts the attack locally; a host is the server, so it skips this
            // and starts the attack only through the command path, which avoids starting it twice.
            if (!isServer && isLocalPlayer)
            {
                // Do action immediately
                DoAttack(actionId, equippedPosition, target);
            }
            // Request action on server
            if (target == null)
                CmdAttack(actionId, equippedPosition);
            else
                CmdAttackWithTarget(actionId, equippedPosition, target.netId);
            return true;
        }

        /// <summary>
        /// Server-side overload for targeted commands: it resolves the network id with
        /// NetworkServer.FindLocalObject and falls back to an untargeted attack when no object is
        /// found.
        /// </summary>
        protected void DoAttack(int actionId, ItemData.EquipablePosition equippedPosition, NetworkInstanceId netId)
        {
            GameObject go = NetworkServer.FindLocalObject(netId);
            if (go != null)
                DoAttack(actionId, equippedPosition, go.GetComponent<CharacterHandler>());
            else
                DoAttack(actionId, equippedPosition, null);
        }

        /// <summary>
        /// StartAction clears previous data and restamps the start time, so it must come before the
        /// fields below are set; if an action is already running, nothing changes.
        /// </summary>
        protected void DoAttack(int actionId, ItemData.EquipablePosition equippedPosition, CharacterHandler target = null)
        {
            // If action cannot start, return
            if (!StartAction())
                return;
            // Assign targeting
            Handler.currentTarget = target;
            // Prepare data
            IsActionExecuted = false;
            IsDoingAction = true;
            // Freeze movement when attack
            isActionFreezeMovement = true;
            // Assign action currently used equipped position which will be used to spawn weapon object
            actionAttackEquippedPosition = equippedPosition;
            // Get calculation instance for preparing action duration
            CharacterStatusCalculation calculation = Handler.Status.StatusCalculation;
            OverrideActionData overrideData;
            // An override entry for this action id replaces the status-computed durations, both
            // passed through CalculateActionDuration; if the override execute time exceeds its
            // total, the ActionExecuteDuration getter clamps it to the total.
            if (Handler.Data.OverrideAttackActionDataMap.TryGetValue(actionId, out overrideData))
            {
                // Use overide execute duration
                ActionExecuteDuration = calculation.CalculateActionDuration(overrideData.overrideExecuteDuration);
                TotalActionDuration = calculation.CalculateActionDuration(overrideData.overrideTotalDuration);
            }
            else
            {
                // Use calculated duration
                ActionExecuteDuration = calculation.AttackExecuteDuration;
                TotalActionDuration = calculation.TotalAttackDuration;
            }
            // Play animations on all clients
            if (isServer)
            {
                // The server broadcasts the animation by RPC and plays it directly only when it is
                // the local player; the else branch covers a remote client that is predicting its
                // own attack.
                Handler.RpcActAction(actionId);
                // Play animation immediately at server
                if (isLocalPlayer)
                    Handler.DoActAction(actionId);
            }
            else
            {
                // Play animation immediately when not server
                Handler.DoActAction(actionId);
            }
        }

        public override void ExecuteActionLogic()
        {
            ExecuteAttack();
        }

        protected void ExecuteAttack()
        {
            // The weapon lookup happens on every machine, but damage is spawned only on the server
            // and only while the action is still running.
            CharacterItem weapon = Handler.Equipment.FindEquippedItem(actionAttackEquippedPosition);
            // === This part will be processed on server only === //
            if (IsDoingAction && isServer)
            {
                // Defaults to the character's own weapon damage prefab, which is used when the
                // stored slot holds no weapon.
                string weaponDamageName = Handler.Data.WeaponDamage.name;
                // If weapon was equipped at the position, use its weapon damage prefab instead
                if (!weapon.IsEmpty())
                    weaponDamageName = weapon.Data.WeaponDamage.name;
                Handler.SpawnWeaponDamage(weaponDamageName, Handler.GetSpawningWeaponDamagePosition(), Handler.GetLookAtActionTargetRotation());
            }
        }

        public override void ClearActionData()
        {
            base.ClearActionData();
            actionAttackEquippedPosition = ItemData.EquipablePosition.None;
        }

        /// <summary>
        /// Recomputes the attacking weapon from the server's own equipment state, in the same way
        /// RequestAction does on the client.
        /// </summary>
        private void GetServerAttackData(out int actionId, out ItemData.EquipablePosition equippedPosition)
        {
            CharacterItem weapon;
            equippedPosition = ItemData.EquipablePosition.None;
            if (Handler.Equipment.GetAttackingWeapon(out weapon, out actionId))
                equippedPosition = weapon.EquippedPosition;
        }

        [Command]
        private void CmdAttack(int actionId, ItemData.EquipablePosition equippedPosition)
        {
            if (Handler.Data == null)
                return;
            // The id and slot sent by the client are overwritten here, so the server's equipment
            // decides which attack is played.
            GetServerAttackData(out actionId, out equippedPosition);
            DoAttack(actionId, equippedPosition, null);
        }

        [Command]
        private void CmdAttackWithTarget(int actionId, ItemData.EquipablePosition equippedPosition, NetworkInstanceId netId)
        {
            if (Handler.Data == null)
                return;
            GetServerAttackData(out actionId, out equippedPosition);
            DoAttack(actionId, equippedPosition, netId);
        }
    }
}
