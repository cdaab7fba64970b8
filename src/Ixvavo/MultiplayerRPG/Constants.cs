/*
 * Layer name strings for characters and items, kept in one place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.MultiplayerRPG
{
    public class Constants
    {
        public const string CharacterLayer = "Character";
        public const string ItemLayer = "Item";
    }
}
