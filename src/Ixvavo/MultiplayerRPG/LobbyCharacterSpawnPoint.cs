/*
 * Holds the lobby spawn point where preview characters are placed. A newer spawn point replaces
 * the current one and destroys its object, the opposite of IAPNetworkManager.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class LobbyCharacterSpawnPoint : MonoBehaviour
    {
        public static LobbyCharacterSpawnPoint Singleton { get; protected set; }

        private void Awake()
        {
            if (Singleton != null)
                Destroy(Singleton.gameObject);

            Singleton = this;
        }

        public static void Spawn(GameObject actor)
        {
            // Without a spawn point the actor keeps its current parent, so the zeroed local
            // transform is relative to that parent.
            if (Singleton != null)
                actor.transform.parent = Singleton.transform;
            actor.transform.localPosition = Vector3.zero;
            actor.transform.localScale = Vector3.one;
            actor.transform.localEulerAngles = Vector3.zero;
            actor.SetActive(true);
        }
    }
}
