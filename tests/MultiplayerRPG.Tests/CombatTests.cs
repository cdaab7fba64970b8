/*
 * Combat tests drive the server and the player through TestWorld. They cover the attack key
 * killing a goblin, with its rewards, its drop, its respawn and the drop expiring. They also cover
 * an attack cut short, click-to-attack kills that level the player up, and the exp-threshold
 * arithmetic of leveling. Two further tests check weapon-damage filtering by team and angle, and
 * that weapon-damage prefabs with similar names register under separate asset ids. The last has a
 * goblin kill an idle player. Click turns a world point into a mouse press by passing its x and z
 * as the mouse's x and y.
 */
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class CombatTests
    {
        static void Click(Vector3 worldPosition)
        {
            // World z becomes mouse y. The button is released without a further frame, so the
            // release is seen on the caller's next Run.
            Input.mousePosition = new Vector3(worldPosition.x, worldPosition.z, 0f);
            Input.SetMouseButton(0, true);
            TestWorld.Run(1);
            Input.SetMouseButton(0, false);
        }

        [Fact]
        public void TheAttackKeyKillsAGoblinForItsExpMoneyAndADropThatVanishesWhileTheGoblinComesBack()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var goblin = TestWorld.FaceAGoblin(me);
            // The button stays held until the goblin is dead, so repeated attacks are made.
            Input.SetButton("Fire1", true);
            UICharacterStatus opponentBar = null;
            // The assignment inside the lambda keeps the first status bar found under the
            // container once it appears.
            TestWorld.Until(() => (opponentBar = UIInGameController.Singleton.characterStatusContainer.GetComponentInChildren<UICharacterStatus>()) != null);
            Assert.Same(goblin.Status, opponentBar.characterStatus);
            TestWorld.Until(() => goblin.IsDead());
            Input.SetButton("Fire1", false);
            var deathPosition = goblin.transform.position;
            TestWorld.Run(2);
            // Once its target has died, the opponent's bar is hidden rather than destroyed.
            Assert.False(opponentBar.gameObject.activeSelf);
            // One kill must give exactly the minimum exp and money, and level 1, because that exp
            // stays below the first threshold.
            Assert.Equal(ExampleData.goblin.rewardExpMin, me.Status.Exp);
            Assert.Equal(1, me.Status.Level);
            Assert.Equal(ExampleData.goblin.rewardMoneyMin, me.Inventory.Money);
            var drop = Assert.Single(Object.FindObjectsOfType<CharacterItemDrop>());
            Assert.Equal(ExampleData.goblinEar.name, drop.DataName);
            Assert.Equal(1, drop.Amount);
            // The drop must appear where the goblin died, within 0.01 units.
            Assert.True(Vector3.Distance(deathPosition, drop.transform.position) < 0.01f);
            Assert.True(drop.dropModel != null);

            // The respawn delay plus a 0.5 s margin.
            TestWorld.Seconds(ExampleData.goblin.respawnDelay + 0.5f);
            Assert.False(goblin.IsDead());
            // The respawned goblin has full hp; the last argument is the decimal precision.
            Assert.Equal(goblin.Status.StatusCalculation.MaxHp, goblin.Status.CurrentHp, 0);
            // Only x and z are compared with the respawn position.
            Assert.Equal(new Vector2(goblin.respawnPosition.x, goblin.respawnPosition.z), new Vector2(goblin.transform.position.x, goblin.transform.position.z));
            // The drop outlives the respawn because its lifetime is longer. Unity's overloaded ==
            // treats a destroyed object as null.
            Assert.True(drop != null);
            // Added to the earlier wait, this makes the item-drop lifetime plus 0.5 s since the
            // death. For example, with a 3 s delay and a 10 s lifetime it waits 3.5 s, then 7 s,
            // 10.5 s in all.
            TestWorld.Seconds(GlobalNetworkManager.Config.itemDropLifeTime - ExampleData.goblin.respawnDelay);
            Assert.Empty(Object.FindObjectsOfType<CharacterItemDrop>());
        }

        [Fact]
        public void AnAttackEndedBeforeItsHitDoesNoDamage()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var goblin = TestWorld.FaceAGoblin(me);
            var hp = goblin.Status.CurrentHp;
            // Attack starts the attack action at once, so IsDoingAction is already true on the
            // next line.
            me.Attack(null);
            var action = me.GetComponent<AttackCharacterAction>();
            Assert.True(action.IsDoingAction);
            // Ending the action before its hit lands; the one second waited afterwards would
            // reveal a hit that came late.
            action.EndAction();
            TestWorld.Run(2);
            Assert.False(action.IsDoingAction);
            TestWorld.Seconds(1f);
            Assert.Equal(hp, goblin.Status.CurrentHp);
        }

        [Fact]
        public void ClickedGoblinsAreWalkedToAndKilledAndTheSecondKillLevelsUp()
        {
            TestWorld.Start(HostType.Multiplayer);
            // The mode is set on the prototype before the player spawns, so the spawned player
            // uses the example's click-to-move control.
            GlobalNetworkManager.Config.playerCharacterHandlerPrototype.GetComponent<PlayerMixInputController>().controllerMode = TestWorld.ExampleControllerMode;
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            // The player starts 8 units west of the monster area and walks to each clicked goblin.
            me.Teleport(ExampleMap.MonsterAreaPosition + new Vector3(-8f, 0f, 0f));
            for (var i = 0; i < 2; ++i)
            {
                // A click where a goblin died lands on its drop, so only the living are clicked.
                var goblin = TestWorld.Goblins().FirstOrDefault(g => !g.IsDead());
                if (goblin == null)
                    break;
                Click(goblin.transform.position);
                TestWorld.Until(() => goblin.IsDead());
            }
            TestWorld.Run(2);
            Assert.False(me.IsDead());
            Assert.Equal(2, me.Status.Level);
            // The second kill crosses the first threshold, which is subtracted from the exp. For
            // example, a minimum of 60 and a first threshold of 100 leave 2 × 60 − 100 = 20.
            Assert.Equal(2 * ExampleData.goblin.rewardExpMin - GlobalNetworkManager.Config.expList[0], me.Status.Exp);
            Assert.Equal(GlobalNetworkManager.Config.statusPointPerLevel, me.Status.StatusPoint);
            Assert.Equal(GlobalNetworkManager.Config.skillPointPerLevel, me.Status.SkillPoint);
            // Each of the two kills leaves one drop.
            Assert.Equal(2, Object.FindObjectsOfType<CharacterItemDrop>().Length);
        }

        [Fact]
        public void ExpLevelsUpOnceForEachThresholdItPassesAndStopsAtTheLastLevel()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var config = GlobalNetworkManager.Config;
            // The first two thresholds plus 50 are passed in one call. The level goes from 1 to 3,
            // 50 exp is left over, and the points for two levels are given.
            me.Status.CollectExp += config.expList[0] + config.expList[1] + 50;
            Assert.Equal(3, me.Status.Level);
            Assert.Equal(50, me.Status.Exp);
            Assert.Equal(2 * config.statusPointPerLevel, me.Status.StatusPoint);
            Assert.Equal(2 * config.skillPointPerLevel, me.Status.SkillPoint);
            // Adding the sum of all thresholds overshoots. The level stops at expList.Length + 1,
            // one level per threshold, and the skill points stop at one grant per threshold.
            me.Status.CollectExp += config.expList.Sum();
            Assert.Equal(config.expList.Length + 1, me.Status.Level);
            Assert.True(me.Status.IsLevelMax);
            Assert.Equal(config.expList.Length * config.skillPointPerLevel, me.Status.SkillPoint);
        }

        [Fact]
        public void WeaponDamageSparesTheOwnersTeamAndWhatLiesOutsideItsAngle()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            var goblins = TestWorld.Goblins();
            var owner = goblins[0];
            var position = owner.transform.position;
            // Relative to the owner, facing +x, the second goblin lies about 34° off the axis
            // (atan(0.4/0.6)). The player lies at 0° and the other player at 180°, so only the
            // team and the angle decide who is hit.
            goblins[1].Teleport(position + new Vector3(0.6f, 0f, 0.4f));
            me.Teleport(position + new Vector3(0.8f, 0f, 0f));
            other.Teleport(position + new Vector3(-0.8f, 0f, 0f));
            var hp = new[] { goblins[1].Status.CurrentHp, me.Status.CurrentHp, other.Status.CurrentHp };
            // The damage faces +x from the owner's position.
            owner.SpawnWeaponDamage(GlobalNetworkManager.Config.defaultWeaponDamage.name, 50, 50, true, position, Quaternion.LookRotation(Vector3.right));
            TestWorld.Run(1);
            Assert.Equal(hp[0], goblins[1].Status.CurrentHp);
            // Only the player takes the 50 damage: the second goblin is on the owner's team, and
            // the other player is behind the owner.
            Assert.Equal(hp[1] - 50f, me.Status.CurrentHp, 0);
            Assert.Equal(hp[2], other.Status.CurrentHp);
        }

        [Fact]
        public void WeaponDamagesOfLikeNamesAreEachSpawnedByTheirOwnAssetId()
        {
            TestWorld.Start(HostType.Multiplayer);
            var names = new[] { "Stomp", "Storm", "SwordSlash01", "SwordSlash02" };
            foreach (var name in names)
                GameNetworkManagerConfig.AddWeaponDamageToMap(GameNetworkManagerConfig.CreateWeaponDamagePrototype(name));
            foreach (var name in names)
            {
                var prefab = GameNetworkManagerConfig.GetWeaponDamage(name).gameObject;
                // Each prototype must be registered in ClientScene.prefabs under its own
                // NetworkIdentity asset id.
                Assert.Same(prefab, UnityEngine.Networking.ClientScene.prefabs[prefab.GetComponent<UnityEngine.Networking.NetworkIdentity>().assetId]);
            }
        }

        [Fact]
        public void AGoblinHuntsAnIdlePlayerDown()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var goblin = TestWorld.Goblins()[0];
            // The player stands 5 units west of the first goblin and is given no input.
            me.Teleport(goblin.transform.position + new Vector3(-5f, 0f, 0f));
            var start = me.transform.position;
            TestWorld.Until(() => me.IsDead(), 5000);
            // The player never moved, so the goblin must have come to the player.
            Assert.Equal(start, me.transform.position);
            // At the player's death at least one goblin is within its attack distance of the
            // player's bounds.
            Assert.Contains(TestWorld.Goblins(), g => me.ClosestDistanceToBounds(g) <= g.AttackDistance);
            TestWorld.Run(2);
            // Death brings up the exit dialog.
            Assert.True(UIInGameController.Singleton.exit.IsVisible);
        }
    }
}
