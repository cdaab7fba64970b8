/*
 * Gathers every spawn point in a scene into lists owned by one instance, the static Singleton, so
 * that static helpers can return either a random point or a point by id. Both helpers return
 * Vector3.zero when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class PlayerSpawnPoint : NetworkBehaviour
    {
        public static PlayerSpawnPoint Singleton { get; protected set; }
        private List<PlayerSpawnPoint> spawnPoints;
        /// <summary>
        /// Keyed by id; only the first point registered with a given id is kept.
        /// </summary>
        private Dictionary<string, PlayerSpawnPoint> _specificSpawnPoints;
        public string id;

        public List<PlayerSpawnPoint> SpawnPoints
        {
            get
            {
                if (spawnPoints == null)
                    spawnPoints = new List<PlayerSpawnPoint>();
                return spawnPoints;
            }
        }

        public Dictionary<string, PlayerSpawnPoint> SpecificSpawnPoints
        {
            get
            {
                if (_specificSpawnPoints == null)
                    _specificSpawnPoints = new Dictionary<string, PlayerSpawnPoint>();
                return _specificSpawnPoints;
            }
        }

        private void Awake()
        {
            // The first spawn point to wake in a scene becomes Singleton and every point adds itself
            // to its lists; the static getters need one in the scene.
            if (Singleton == null)
            {
                // Unity treats a destroyed object as null, so after a scene change the first point
                // to wake replaces the old Singleton.
                Singleton = this;
                SpecificSpawnPoints.Clear();
                SpawnPoints.Clear();
            }
            if (!string.IsNullOrEmpty(id) && !Singleton.SpecificSpawnPoints.ContainsKey(id))
                Singleton.SpecificSpawnPoints.Add(id, this);
            if (!Singleton.SpawnPoints.Contains(this))
                Singleton.SpawnPoints.Add(this);
        }

        /// <summary>
        /// Reads Singleton without a null check, so at least one spawn point must have woken first.
        /// </summary>
        public static Vector3 GetRandomPlayerSpawnPoint()
        {
            if (Singleton.SpawnPoints.Count > 0)
                return Singleton.SpawnPoints[Random.Range(0, Singleton.SpawnPoints.Count)].transform.position;
            return Vector3.zero;
        }

        public static Vector3 GetPlayerSpawnPointById(string id)
        {
            if (!string.IsNullOrEmpty(id) && Singleton.SpecificSpawnPoints.ContainsKey(id))
                return Singleton.SpecificSpawnPoints[id].transform.position;
            return Vector3.zero;
        }
    }
}
