/*
 * A networked item pickup in the world. The server calls Spawn to set the synced name, level and
 * amount, place the object, spawn it on the network and schedule its destruction after the
 * configured lifetime. Clients build the visual in LateUpdate once a non-empty synced dataName
 * arrives, instancing the item's dropModel prefab as a child. IsDead returns true unconditionally.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class CharacterItemDrop : GameEntity
    {
        [SyncVar]
        public string dataName;
        [SyncVar]
        public int level;
        [SyncVar]
        public int amount;
        /// <summary>
        /// Set by CharacterItemDropChildren.Awake; it supplies the collider when this object has
        /// none of its own.
        /// </summary>
        public CharacterItemDropChildren child;
        public GameObject dropModel;

        protected string lastDataName;
        /// <summary>
        /// Prefab resolved from dataName and reused once set, so a later, different dataName keeps
        /// showing the first model.
        /// </summary>
        protected GameObject dropModelPrototype;

        public string DataName { get { return dataName; } }
        public int Level { get { return level; } }
        public int Amount { get { return amount; } }

        public override Collider PhysicCollider
        {
            get
            {
                if (child != null && physicCollider == null)
                    physicCollider = child.PhysicCollider;
                return base.PhysicCollider;
            }
        }
        
        /// <summary>
        /// Random yaw between 0 and 360 degrees, with no tilt.
        /// </summary>
        public virtual void Spawn(string dataName, int level, int amount, Vector3 position)
        {
            var rotation = Quaternion.identity;
            rotation.eulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);
            Spawn(dataName, level, amount, position, rotation);
        }

        public virtual void Spawn(string dataName, int level, int amount, Vector3 position, Quaternion rotation)
        {
            // Does nothing except on an active server.
            if (!NetworkServer.active)
                return;
            if (dropModelPrototype == null)
                dropModelPrototype = GetModelFromData(dataName);
            // An item with no drop model destroys this object before it is ever spawned on the
            // network.
            if (dropModelPrototype == null)
            {
                Debug.LogWarning("dropActorPrototype is not found");
                Destroy(gameObject);
                return;
            }
            this.dataName = dataName;
            this.level = level;
            this.amount = amount;
            transform.position = position;
            transform.rotation = rotation;
            // The synced fields are assigned before NetworkServer.Spawn so that clients receive
            // them with the spawn.
            NetworkServer.Spawn(gameObject);
            StartCoroutine(DestroyRoutine(GlobalNetworkManager.Config.itemDropLifeTime));
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so the lifetime runs even while the game
        /// is paused.
        /// </summary>
        private IEnumerator DestroyRoutine(float timeInSeconds)
        {
            yield return new WaitForSecondsRealtime(timeInSeconds);
            NetworkServer.Destroy(gameObject);
        }

        public virtual void SetupModel()
        {
            if (dropModelPrototype == null)
                dropModelPrototype = GetModelFromData(dataName);
            if (dropModelPrototype == null)
                return;
            // Replaces any existing model instead of stacking a second one.
            if (dropModel != null)
                Destroy(dropModel);
            dropModel = Instantiate(dropModelPrototype);
            dropModel.transform.SetParent(transform);
            dropModel.transform.localPosition = Vector3.zero;
            dropModel.transform.localScale = Vector3.one;
            dropModel.transform.localEulerAngles = Vector3.zero;
            dropModel.gameObject.SetActive(true);
        }

        public override bool IsDead()
        {
            return true;
        }

        [ClientCallback]
        protected virtual void LateUpdate()
        {
            if (!NetworkClient.active)
                return;
            // Builds the model only if none exists yet, when a new non-empty dataName arrives;
            // lastDataName remembers the last one seen.
            if (!string.IsNullOrEmpty(dataName) && dataName != lastDataName)
            {
                if (dropModel == null)
                    SetupModel();
                lastDataName = dataName;
            }
        }

        public static GameObject GetModelFromData(string dataName)
        {
            ItemData itemData;
            if (GameNetworkManagerConfig.ItemDataMap.TryGetValue(dataName, out itemData))
                return itemData.dropModel;
            return null;
        }
    }
}
