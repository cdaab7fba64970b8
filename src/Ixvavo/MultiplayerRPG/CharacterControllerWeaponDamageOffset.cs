/*
 * Supplies the weapon damage offset as the center of the character's CharacterController, which
 * Init fetches.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterControllerWeaponDamageOffset : BaseWeaponDamageOffset<CharacterController>
    {
        public override Vector3 GetOffset(Transform transform)
        {
            return CalculatingComponent.center;
        }
    }
}
