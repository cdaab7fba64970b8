// Stand-in for the Unity Standard Assets package (Cameras): follows its target each LateUpdate.
using UnityEngine;

namespace UnityStandardAssets.Cameras
{
    public abstract class AbstractTargetFollower : MonoBehaviour
    {
        [SerializeField]
        protected Transform m_Target;

        public Transform Target
        {
            get { return m_Target; }
        }

        /// <summary>
        /// Follows only in LateUpdate; the Standard Assets class also offers FixedUpdate or manual
        /// updates.
        /// </summary>
        protected virtual void LateUpdate()
        {
            FollowTarget(Time.deltaTime);
        }

        protected abstract void FollowTarget(float deltaTime);

        public virtual void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }
    }

    public abstract class PivotBasedCameraRig : AbstractTargetFollower
    {
        protected Transform m_Cam;
        protected Transform m_Pivot;

        protected virtual void Awake()
        {
            var cam = GetComponentInChildren<Camera>();
            if (cam == null)
                return;
            m_Cam = cam.transform;
            m_Pivot = m_Cam.parent;
        }
    }
}
