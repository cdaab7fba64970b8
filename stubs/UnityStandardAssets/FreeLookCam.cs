// Stand-in for the Unity Standard Assets package (Cameras): a rig that glides to its target and turns with the mouse axes.
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace UnityStandardAssets.Cameras
{
    public class FreeLookCam : PivotBasedCameraRig
    {
        public static FreeLookCam Singleton { get; protected set; }
        [SerializeField]
        private float m_MoveSpeed = 1f;
        [SerializeField]
        private float m_TurnSpeed = 1.5f;
        [SerializeField]
        private float m_TiltMax = 75f;
        [SerializeField]
        private float m_TiltMin = 45f;
        public bool enabledRotation = true;
        /// <summary>
        /// Never read in this stub. In Unity's FreeLookCam the lock-cursor setting locks and hides
        /// the cursor; here the cursor is left as it is.
        /// </summary>
        public bool lockCursor;
        private float m_LookAngle;
        private float m_TiltAngle;

        protected override void Awake()
        {
            base.Awake();
            Singleton = this;
        }

        protected void Update()
        {
            if (!enabledRotation)
                return;
            m_LookAngle += CrossPlatformInputManager.GetAxis("Mouse X") * m_TurnSpeed;
            m_TiltAngle = Mathf.Clamp(m_TiltAngle - CrossPlatformInputManager.GetAxis("Mouse Y") * m_TurnSpeed, -m_TiltMin, m_TiltMax);
            transform.localRotation = Quaternion.Euler(0f, m_LookAngle, 0f);
            if (m_Pivot != null)
                m_Pivot.localRotation = Quaternion.Euler(m_TiltAngle, 0f, 0f);
        }

        protected override void FollowTarget(float deltaTime)
        {
            if (m_Target == null)
                return;
            transform.position = Vector3.Lerp(transform.position, m_Target.position, deltaTime * m_MoveSpeed);
        }
    }
}
