/*
 * Drives a lobby preview character's animator. Once Init has supplied an actor and a data name
 * present in GameNetworkManagerConfig.CharacterDataMap, Update keeps the dead flag off every
 * frame. It sets move speed to 1 while playState is MOVING and to 0 otherwise.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class LobbyCharacterAnimatorController : MonoBehaviour
    {
        public enum PlayState
        {
            IDLE,
            MOVING,
        }

        public string dataName;
        public CharacterActor actor;
        public PlayState playState;

        public CharacterData Data
        {
            // Indexes the map without a ContainsKey check, so call IsReady first.
            get { return GameNetworkManagerConfig.CharacterDataMap[dataName]; }
        }

        void Update()
        {
            // Until an actor and a known data name are set, the animator is left untouched.
            if (IsReady())
            {
                actor.animator.SetBool(CharacterData.ANIMATOR_PARAM_BOOL_DEAD, false);
                if (playState == PlayState.MOVING)
                    actor.animator.SetFloat(CharacterData.ANIMATOR_PARAM_FLOAT_MOVE_SPEED, 1f);
                else
                    actor.animator.SetFloat(CharacterData.ANIMATOR_PARAM_FLOAT_MOVE_SPEED, 0f);
            }
        }

        public bool IsReady()
        {
            return this.actor != null && GameNetworkManagerConfig.CharacterDataMap.ContainsKey(dataName);
        }

        #region InitAndPrepareToSpawn

        public void Init(string dataName, CharacterActor actor)
        {
            this.dataName = dataName;
            this.actor = actor;
            // Every Init resets the state to idle, even when the same character is initialised
            // again.
            this.playState = PlayState.IDLE;
        }

        #endregion
    }
}
