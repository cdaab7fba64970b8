/*
 * Variant of the item drop that, on the server after spawning, sends a random float animator
 * parameter through NetworkAnimatorParameterSender. It can also move the model under a separate
 * container.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    [RequireComponent(typeof(NetworkAnimatorParameterSender))]
    public class CharacterItemDropWithAnimation : CharacterItemDrop
    {
        public Transform dropModelContainter;
        public Animator animator;
        public string animatorDropTypeFloatParameter;
        public float randomDropTypeMin;
        public float randomDropTypeMax;

        protected NetworkAnimatorParameterSender networkAnimator;

        public override void Spawn(string dataName, int level, int amount, Vector3 position, Quaternion rotation)
        {
            base.Spawn(dataName, level, amount, position, rotation);
            // Only the server picks the value, a random float between randomDropTypeMin and
            // randomDropTypeMax, and hands it to the sender together with the animator to drive.
            if (animator != null && isServer)
            {
                networkAnimator = GetComponent<NetworkAnimatorParameterSender>();
                networkAnimator.animator = animator;
                networkAnimator.SetFloat(animatorDropTypeFloatParameter, Random.Range(randomDropTypeMin, randomDropTypeMax), true, true);
            }
        }

        public override void SetupModel()
        {
            base.SetupModel();
            // Moves the model from the root into the container and resets its local transform,
            // because SetParent keeps world placement and the container may be offset, rotated or
            // scaled.
            if (dropModelContainter != null)
            {
                dropModel.transform.SetParent(dropModelContainter);
                dropModel.transform.localPosition = Vector3.zero;
                dropModel.transform.localScale = Vector3.one;
                dropModel.transform.localEulerAngles = Vector3.zero;
            }
        }
    }
}
