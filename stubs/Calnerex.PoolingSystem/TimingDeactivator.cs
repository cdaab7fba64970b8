// Stand-in for the outside pooling package (Calnerex.PoolingSystem): frees the object a set time after it was enabled.
using UnityEngine;

namespace Calnerex.PoolingSystem
{
    public class TimingDeactivator : BaseDeactivator
    {
        public float deactivatingTime;
        protected float remainingTime;

        protected virtual void OnEnable()
        {
            remainingTime = deactivatingTime;
        }

        public override void UpdateLogic()
        {
            remainingTime -= Time.deltaTime;
        }

        public override bool IsDeactivating()
        {
            return remainingTime <= 0f;
        }
    }
}
