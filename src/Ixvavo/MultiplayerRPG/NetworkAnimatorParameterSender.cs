using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class NetworkAnimatorParameterSender : NetworkBehaviour
    {
        public Animator animator;

        /// <summary>
        /// Sets the parameter here when setLocal, and from the server on the clients when
        /// sendToClients.
        /// </summary>
        public void SetFloat(string parameterName, float value, bool setLocal, bool sendToClients)
        {
            if (setLocal && animator != null)
                animator.SetFloat(parameterName, value);
            if (sendToClients && isServer)
                RpcSetFloat(parameterName, value);
        }

        [ClientRpc]
        protected void RpcSetFloat(string parameterName, float value)
        {
            // A host set it already as the server.
            if (!isServer && animator != null)
                animator.SetFloat(parameterName, value);
        }
    }
}
