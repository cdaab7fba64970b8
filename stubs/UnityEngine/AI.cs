// Stand-in for the Unity engine: NavMeshAgent moving straight toward its destination, NavMeshPath.
namespace UnityEngine.AI
{
    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 simPosition, m_Destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// True whenever the agent is active and enabled, with no NavMesh check.
        /// </summary>
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public Vector3 velocity { get; set; }
        public float remainingDistance { get { return hasPath ? Vector3.Distance(simPosition, m_Destination) : 0f; } }
        public Vector3 nextPosition
        {
            get { return simPosition; }
            set
            {
                simPosition = value;
                if (updatePosition)
                    transform.position = value;
            }
        }
        public NavMeshPath path
        {
            get { return new NavMeshPath { corners = hasPath ? new[] { simPosition, m_Destination } : new Vector3[0] }; }
        }

        /// <summary>
        /// No pathfinding: any target is accepted and followed in a straight line, where Unity
        /// plans a NavMesh route and can return false.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            hasPath = true;
            return true;
        }
        void OnEnable() { simPosition = transform.position; }

        void Update()
        {
            if (updatePosition)
                simPosition = transform.position;
            if (!hasPath || isStopped || remainingDistance <= stoppingDistance)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 to = Vector3.MoveTowards(simPosition, m_Destination, speed * Time.deltaTime);
            if (Vector3.Distance(to, m_Destination) < stoppingDistance)
                to = m_Destination + (simPosition - m_Destination).normalized * stoppingDistance;
            velocity = Time.deltaTime > 0f ? (to - simPosition) / Time.deltaTime : Vector3.zero;
            if (updateRotation && new Vector3(velocity.x, 0f, velocity.z).sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.LookRotation(new Vector3(velocity.x, 0f, velocity.z));
            nextPosition = to;
        }
    }
}
