/*
 * Keeps client animators in step with the server. Every updateInterval seconds of unscaled time,
 * the server sends each listed layer's current state hash and normalized time by RPC. Pure clients
 * then jump their animator to that point.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [RequireComponent(typeof(Animator))]
    public class NetworkAnimatorPlay : NetworkBehaviour
    {
        public int[] animationLayers = new int[] { 0 };
        public float updateInterval = 0.5f;

        private Animator animator;
        private float syncTimeElapsed;

        void Awake()
        {
            animator = GetComponent<Animator>();
            // Starting from the current time makes the first sync wait one full interval.
            syncTimeElapsed = Time.unscaledTime;
        }

        void Update()
        {
            if (!isServer)
                return;

            // Unscaled time keeps the interval independent of Time.timeScale. At 0.5, each listed
            // layer is sent at most twice per second.
            if (Time.unscaledTime - syncTimeElapsed >= updateInterval)
            {
                for (int i = 0; i < animationLayers.Length; ++i)
                {
                    var layer = animationLayers[i];
                    var stateInfo = animator.GetCurrentAnimatorStateInfo(layer);
                    RpcSetAnimatorPlayTime(stateInfo.shortNameHash, layer, stateInfo.normalizedTime);
                }
                syncTimeElapsed = Time.unscaledTime;
            }
        }

        [ClientRpc]
        void RpcSetAnimatorPlayTime(int nameHash, int layer, float time)
        {
            // A host is both server and client, so it skips this call because its animator already
            // drives the state.
            if (!isServer)
                animator.Play(nameHash, layer, time);
        }
    }
}
