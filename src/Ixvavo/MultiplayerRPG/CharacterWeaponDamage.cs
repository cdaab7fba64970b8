using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Server side: on its first frame it hurts, once each, the characters within damageDistance of
    /// its owner and at most damageAngle degrees off the owner's forward that are not on the owner's
    /// team (players only when they duel each other), then it goes.
    /// </summary>
    public class CharacterWeaponDamage : NetworkBehaviour
    {
        public int damageMin;
        public int damageMax;
        public bool isDamageIgnoreCharacterDefend;
        public float damageDistance;
        public float damageAngle;
        [System.NonSerialized]
        public CharacterHandler owner;

        protected virtual void Start()
        {
            if (!isServer)
                return;
            if (owner != null)
            {
                var damagedCharacters = new HashSet<CharacterHandler>();
                var colliders = Physics.OverlapSphere(owner.transform.position, damageDistance, LayerMask.GetMask("Character"));
                foreach (var collider in colliders)
                {
                    var target = collider.GetComponent<CharacterHandler>();
                    if (target == null || target == owner || target.IsDead() || target.IsSameTeamWith(owner) || !damagedCharacters.Add(target))
                        continue;
                    if (target is PlayerCharacterHandler && owner is PlayerCharacterHandler && !target.IsDuelWith(owner))
                        continue;
                    var direction = target.transform.position - owner.transform.position;
                    direction.y = 0f;
                    if (direction != Vector3.zero && Vector3.Angle(owner.transform.forward, direction) > damageAngle)
                        continue;
                    if (owner.ClosestDistanceToBounds(target) > damageDistance)
                        continue;
                    target.ReceiveDamage(owner, Random.Range(damageMin, damageMax + 1), isDamageIgnoreCharacterDefend);
                }
            }
            NetworkServer.Destroy(gameObject);
        }
    }
}
