/*
 * Builds the map scene's objects when the scene manager loads it. Ground comes first, then a spawn
 * point, goblin area and dead area, each made inactive, set up and only then activated, so their
 * settings are in place before Awake. Last comes the merchant, cloned from the config's NPC
 * prototype. The map needs ExampleData.Register to have run, for the goblin and merchant data.
 */
using Ixvavo.MultiplayerRPG;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The map scene: ground, a player spawn point, a goblin spawn area, the merchant NPC and a dead area below the ground.
    /// </summary>
    public static class ExampleMap
    {
        public static readonly Vector3 SpawnPosition = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 MonsterAreaPosition = new Vector3(20f, 0f, 0f);
        public static readonly Vector3 MerchantPosition = new Vector3(0f, 0f, 5f);

        public static void Build()
        {
            var ground = ExampleScene.New("Ground").AddComponent<BoxCollider>();
            // Centring the collider half a unit down with height 1 puts its top face at y = 0, the
            // height of the spawn positions above.
            ground.center = new Vector3(0f, -0.5f, 0f);
            ground.size = new Vector3(400f, 1f, 400f);

            var spawnPoint = ExampleScene.Inactive<PlayerSpawnPoint>("PlayerSpawnPoint");
            spawnPoint.transform.position = SpawnPosition;
            spawnPoint.gameObject.SetActive(true);

            var area = ExampleScene.Inactive<MonsterSpawnArea>("GoblinSpawnArea");
            area.transform.position = MonsterAreaPosition;
            area.areaRadius = 3f;
            area.spawnAmount = 2;
            area.characterData = ExampleData.goblin;
            area.gameObject.SetActive(true);

            var deadArea = ExampleScene.Inactive<DeadArea>("DeadArea");
            deadArea.checkMinYDead = true;
            deadArea.minYDead = -10f;
            deadArea.gameObject.SetActive(true);

            var merchant = Object.Instantiate(GlobalNetworkManager.Config.npcHandlerPrototype);
            merchant.name = "Merchant";
            // The NPC finds its data by asset name, which is "Merchant" here.
            merchant.DataName = ExampleData.merchant.name;
            merchant.disableMovements = true;
            merchant.transform.position = MerchantPosition;
        }
    }
}
