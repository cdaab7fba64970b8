/*
 * When the server starts, spawns spawnAmount monsters of one character data at random points
 * around this object. Awake first registers that data in the config map, which OnStartServer then
 * checks by name. The green wire sphere drawn when selected shows areaRadius in the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class MonsterSpawnArea : NetworkBehaviour
    {
        public float areaRadius;
        public int spawnAmount;
        public CharacterData characterData;

        private List<MonsterHandler> spawnedMonsters;

        public List<MonsterHandler> SpawnedMonster
        {
            get
            {
                if (spawnedMonsters == null)
                    spawnedMonsters = new List<MonsterHandler>();
                return spawnedMonsters;
            }
        }

        private void Awake()
        {
            // Runs before OnStartServer, so the map lookup there can find this data.
            GameNetworkManagerConfig.AddCharacterDataToMap(characterData);
        }

        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, areaRadius);
        }

        public override void OnStartServer()
        {
            if (!isServer)
                return;

            // Aborts the whole spawn, with a warning, when the data is missing or its name did not
            // register.
            if (characterData == null || !GameNetworkManagerConfig.CharacterDataMap.ContainsKey(characterData.name))
            {
                Debug.LogWarning("Can not spawn monster, character data was not found.");
                return;
            }

            var dataName = characterData.name;
            for (var i = 0; i < spawnAmount; ++i)
            {
                // Offsets are drawn in a square of side 2 × areaRadius on the XZ plane, not in the
                // gizmo's sphere. With radius 5, x and z each fall in [-5, 5], so corners reach
                // about 7.07 from the centre. Y stays at this object's height.
                var pos = transform.position + new Vector3(Random.Range(-areaRadius, areaRadius), 0f, Random.Range(-areaRadius, areaRadius));
                var spawning = Instantiate(GlobalNetworkManager.Config.monsterHandlerPrototype);
                spawning.DataName = dataName;
                spawning.transform.position = pos;
                NetworkServer.Spawn(spawning.gameObject);
            }
        }
    }
}
