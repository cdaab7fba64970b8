/*
 * Links a child entity to its CharacterItemDrop in Awake so the drop can use this child's
 * collider; parent must be assigned before Awake runs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterItemDropChildren : GameEntity
    {
        public CharacterItemDrop parent;

        private void Awake()
        {
            parent.child = this;
        }
    }
}
