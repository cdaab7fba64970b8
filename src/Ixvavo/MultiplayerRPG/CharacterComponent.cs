/*
 * Base for networked character parts. It finds the CharacterHandler on the same object on first
 * use and caches it, and it exposes that handler as a PlayerCharacterHandler when it is one, or
 * null otherwise.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterComponent : NetworkBehaviour
    {
        protected CharacterHandler handler;
        public CharacterHandler Handler
        {
            get
            {
                if (handler == null)
                    handler = GetComponent<CharacterHandler>();
                return handler;
            }
        }

        public PlayerCharacterHandler PlayerHandler
        {
            get { return Handler as PlayerCharacterHandler; }
        }
    }
}
