using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class SkillTests
    {
        /// <summary>
        /// In a started world, a Multiplayer host whose warrior has the given skills at level 1 in its saved record (the
        /// program has no path that learns a level: class skills start at level 0, not learned).
        /// </summary>
        static PlayerCharacterHandler EnterWithSkills(params SkillData[] skills)
        {
            TestWorld.Lobby.lobbyStartScene.OnHostButtonClick();
            TestWorld.Until(() => TestWorld.Lobby.sceneState == UILobbyController.SceneState.CharacterList);
            TestWorld.CreateCharacter("Hero", ExampleData.warrior);
            var record = PlayerDatabase.me.Characters[PlayerDatabase.me.selectedCharacterId];
            foreach (var skill in skills)
                record.SkillLevels.SaveRecord(new CharacterSkillLevelDatabase { characterId = record.CharacterId, dataName = skill.name, level = 1 });
            TestWorld.Lobby.StartGame();
            TestWorld.Until(() => PlayerCharacterHandler.Me != null && GlobalNetworkManager.State == GameState.Play);
            TestWorld.Run(5);
            return PlayerCharacterHandler.Me;
        }

        /// <summary>The cast key for one frame, then the skill's action time.</summary>
        static void Cast()
        {
            Input.SetButton("Fire2", true);
            TestWorld.Run(1);
            Input.SetButton("Fire2", false);
            TestWorld.Seconds(0.4f);
        }

        static float GoblinsHp()
        {
            return TestWorld.Goblins().Sum(g => g.Status.CurrentHp);
        }

        /// <summary>Casts; the goblin loses Power Strike's damage less its armour's share.</summary>
        static void CastPowerStrikeOn(MonsterHandler goblin)
        {
            var hp = goblin.Status.CurrentHp;
            Cast();
            var armor = goblin.Status.StatusCalculation.Armor;
            var rate = 1f - 0.06f * armor / (1f + 0.06f * Mathf.Abs(armor));
            var level = ExampleData.powerStrike.levels[0];
            Assert.InRange(hp - goblin.Status.CurrentHp, Mathf.CeilToInt(level.minDamage * rate) - 0.1f, Mathf.CeilToInt(level.maxDamage * rate));
        }

        [Fact]
        public void PowerStrikeOnAGoblinDealsTheSkillsDamageForItsMana()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = EnterWithSkills(ExampleData.powerStrike);
            var goblin = TestWorld.FaceAGoblin(me);
            var mana = me.Status.CurrentMana;
            CastPowerStrikeOn(goblin);
            Assert.InRange(mana - me.Status.CurrentMana, ExampleData.powerStrike.levels[0].usageMana - 0.2f, ExampleData.powerStrike.levels[0].usageMana);
        }

        [Fact]
        public void ACastIsRefusedDuringTheCoolDownAndWithoutEnoughMana()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = EnterWithSkills(ExampleData.powerStrike);
            var goblin = TestWorld.FaceAGoblin(me);
            var usageMana = ExampleData.powerStrike.levels[0].usageMana;
            CastPowerStrikeOn(goblin);
            var hp = GoblinsHp();
            var mana = me.Status.CurrentMana;
            Cast();
            Assert.InRange(GoblinsHp(), hp - 0.1f, hp + 0.1f);
            Assert.InRange(me.Status.CurrentMana, mana - 0.1f, mana + 0.1f);

            TestWorld.Seconds(ExampleData.powerStrike.levels[0].coolDown);
            me.Status.CurrentMana = usageMana - 1;
            hp = GoblinsHp();
            Cast();
            Assert.InRange(GoblinsHp(), hp - 0.1f, hp + 0.1f);
            Assert.InRange(me.Status.CurrentMana, usageMana - 1, usageMana - 0.9f);

            me.Status.CurrentMana = usageMana;
            CastPowerStrikeOn(goblin);
        }

        [Fact]
        public void IronSkinRaisesStrengthAndArmourUntilItsDurationEnds()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = EnterWithSkills(ExampleData.ironSkin);
            var calculation = me.Status.StatusCalculation;
            var armor = calculation.Armor;
            var str = calculation.TotalStatusWithBuffs.statusStr;
            var buff = ExampleData.ironSkin.levels[0].buffs[0];
            Cast();
            calculation = me.Status.StatusCalculation;
            Assert.Equal(armor + buff.addArmor, calculation.Armor, 3);
            Assert.Equal(str + buff.addStr, calculation.TotalStatusWithBuffs.statusStr);
            TestWorld.Seconds(buff.buffDuration);
            calculation = me.Status.StatusCalculation;
            Assert.Empty(me.Status.Buffs);
            Assert.Equal(armor, calculation.Armor, 3);
            Assert.Equal(str, calculation.TotalStatusWithBuffs.statusStr);
        }

        [Fact]
        public void AnAreaBuffReachesOnlyTheCharactersWithinItsRange()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            var other = TestWorld.JoinSecondPlayer("Other", ExampleData.mage);
            var buff = new SkillBuff { applyType = SkillBuff.BuffApplyType.NearbyEnemy, addArmor = -3, buffDuration = 10f, activeRange = 3f, applyRate = 1f };
            other.Teleport(me.transform.position + new Vector3(2.5f, 0f, 0f));
            TestWorld.Run(1);
            me.ApplyBuffs(CharacterBuff.APPLIER_TYPE_SKILL, ExampleData.ironSkin.name, new[] { buff });
            Assert.Single(other.Status.Buffs);
            Assert.All(TestWorld.Goblins(), g => Assert.Empty(g.Status.Buffs));

            other.Teleport(me.transform.position + new Vector3(4f, 0f, 0f));
            TestWorld.Run(1);
            me.ApplyBuffs(CharacterBuff.APPLIER_TYPE_SKILL, ExampleData.powerStrike.name, new[] { buff });
            Assert.Single(other.Status.Buffs);
        }
    }
}
