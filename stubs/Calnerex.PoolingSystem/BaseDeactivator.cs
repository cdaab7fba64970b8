// Stand-in for the outside pooling package (Calnerex.PoolingSystem): deactivates a pooled object to free it.
using UnityEngine;

namespace Calnerex.PoolingSystem
{
    public abstract class BaseDeactivator : MonoBehaviour
    {
        protected virtual void Update()
        {
            UpdateLogic();
            if (IsDeactivating())
                gameObject.SetActive(false);
        }

        public abstract void UpdateLogic();

        public abstract bool IsDeactivating();
    }
}
