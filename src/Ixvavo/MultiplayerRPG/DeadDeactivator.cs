/*
 * Pool deactivator that reports deactivation once its target entity is dead; it has no per-frame
 * logic.
 */
using Calnerex.PoolingSystem;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class DeadDeactivator : BaseDeactivator
    {
        public GameEntity target;

        public override void UpdateLogic()
        {
        }

        public override bool IsDeactivating()
        {
            return target != null && target.IsDead();
        }
    }
}
