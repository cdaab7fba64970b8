/*
 * Network behaviour base that gives entities neutral defaults for subclasses to override: team 0,
 * never dead, and damage ignored.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class GameEntity : NetworkBehaviour
    {
        protected Collider physicCollider;
        public virtual Collider PhysicCollider
        {
            get
            {
                // The collider is fetched on first use and cached. A destroyed collider compares
                // equal to null in Unity, which triggers a fresh lookup.
                if (physicCollider == null)
                    physicCollider = GetComponent<Collider>();
                return physicCollider;
            }
        }

        public virtual int TeamId
        {
            get { return 0; }
        }

        public virtual bool IsDead()
        {
            return false;
        }

        public virtual void ReceiveDamage(GameEntity attacker, int damage, bool isDamageIgnoreCharacterDefend)
        {
        }
    }
}
