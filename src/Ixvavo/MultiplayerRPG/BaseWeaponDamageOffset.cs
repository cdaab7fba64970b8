/*
 * Holds a character handler and the component of type T that Init fetches from it, which
 * subclasses read to compute a weapon damage spawn offset.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public abstract class BaseWeaponDamageOffset<T>
    {
        public CharacterHandler Handler { get; protected set; }
        public T CalculatingComponent { get; protected set; }

        public void Init(CharacterHandler characterHandler)
        {
            Handler = characterHandler;
            CalculatingComponent = characterHandler.GetComponent<T>();
        }

        public abstract Vector3 GetOffset(Transform transform);
    }
}
