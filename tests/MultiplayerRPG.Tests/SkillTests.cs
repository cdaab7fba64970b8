/*
 * Drives a started example world through the skills window, the hotkey bar and the cast button to
 * check learning skill levels, casting Power Strike and Iron Skin, and area buffs. The helpers
 * build on TestWorld: EnterWithSkills enters a warrior host, gives it one skill point per skill
 * and learns each through its window entry. Cast and HotKey press an input and then let the
 * skill's action time pass. CastPowerStrikeOn compares a goblin's hit points before and after a
 * cast. Each test first calls TestWorld.Start for a fresh world, and opens the skills window
 * before reading entries.
 */
using System.Linq;
using Example;
using Ixvavo.MultiplayerRPG;
using UnityEngine;
using Xunit;

namespace MultiplayerRPG.Tests
{
    public class SkillTests
    {
        static UIInGameController UI { get { return UIInGameController.Singleton; } }

        static UISkill Entry(SkillData skill)
        {
            // Single throws when no entry, or more than one, carries the skill's name, so a skill
            // missing from the window or listed twice fails the test.
            return UI.skills.Skills.Single(s => s.characterSkill.dataName == skill.name);
        }

        /// <summary>The learn button of the skill's entry in the skills window.</summary>
        static void Learn(SkillData skill)
        {
            Entry(skill).OnAddLevelClick();
            // The frames after the click come before any caller reads the new level or the
            // remaining skill points.
            TestWorld.Run(3);
        }

        /// <summary>In a started world, a Multiplayer warrior host who learns the given skills with skill points given to it.</summary>
        static PlayerCharacterHandler EnterWithSkills(params SkillData[] skills)
        {
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            // One point per skill, so each Learn below has the point it spends; for example, two
            // skills give SkillPoint 2.
            me.Status.SkillPoint = skills.Length;
            TestWorld.PressKey(UI.showSkillsKey);
            foreach (var skill in skills)
                Learn(skill);
            return me;
        }

        /// <summary>The first hotkey slot's key, then the skill's action time.</summary>
        static void HotKey()
        {
            TestWorld.PressKey(KeyCode.Alpha1);
            // Seconds rounds up to whole frames, so the 0.4 s wait is ceil(0.4 / frameTime)
            // frames.
            TestWorld.Seconds(0.4f);
        }

        /// <summary>The cast key for one frame, then the skill's action time.</summary>
        static void Cast()
        {
            // The button is held for exactly one frame and released before the wait.
            Input.SetButton("Fire2", true);
            TestWorld.Run(1);
            Input.SetButton("Fire2", false);
            TestWorld.Seconds(0.4f);
        }

        static float GoblinsHp()
        {
            // Sums over every goblin in the scene, so a change to any one of them shows up in the
            // total.
            return TestWorld.Goblins().Sum(g => g.Status.CurrentHp);
        }

        /// <summary>Casts; the goblin loses Power Strike's damage less its armour's share.</summary>
        static void CastPowerStrikeOn(MonsterHandler goblin, System.Action cast = null)
        {
            var hp = goblin.Status.CurrentHp;
            (cast ?? Cast)();
            var armor = goblin.Status.StatusCalculation.Armor;
            // Damage rate from armour a is 1 - 0.06a / (1 + 0.06|a|). For a = 5 that is 1 - 0.3 /
            // 1.3, about 0.769; a = 0 gives 1, and negative armour gives more than 1.
            var rate = 1f - 0.06f * armor / (1f + 0.06f * Mathf.Abs(armor));
            var level = ExampleData.powerStrike.levels[0];
            // The bounds use only level one's damage, so the caster must have exactly level 1. For
            // min 10, max 20 and rate 0.769, the loss must lie in [ceil(7.69) - 0.1, ceil(15.38)]
            // = [7.9, 16]; the 0.1 lets an exact float equality pass.
            Assert.InRange(hp - goblin.Status.CurrentHp, Mathf.CeilToInt(level.minDamage * rate) - 0.1f, Mathf.CeilToInt(level.maxDamage * rate));
        }

        [Fact]
        public void ANewWarriorLearnsPowerStrikeAtLevelTwoAndCastsItFromAHotKey()
        {
            // Kills every goblin with a held Fire1 to reach level 2, learns Power Strike with the
            // point that brings, puts it on the first hotkey slot, then casts it by hotkey on a
            // respawned goblin.
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            me.Teleport(ExampleMap.MonsterAreaPosition + new Vector3(-8f, 0f, 0f));
            foreach (var prey in TestWorld.Goblins())
            {
                TestWorld.WalkInReach(me, prey);
                Input.SetButton("Fire1", true);
                TestWorld.Until(() => prey.IsDead());
                Input.SetButton("Fire1", false);
            }
            Assert.Equal(2, me.Status.Level);
            TestWorld.PressKey(UI.showSkillsKey);
            Assert.Equal(0, Entry(ExampleData.powerStrike).characterSkill.level);
            Learn(ExampleData.powerStrike);
            Assert.Equal(1, Entry(ExampleData.powerStrike).characterSkill.level);
            // Learning spent the character's point and left zero.
            Assert.Equal(0, me.Status.SkillPoint);

            // Selecting the entry and then the first slot puts the skill on the slot that HotKey's
            // Alpha1 presses.
            Entry(ExampleData.powerStrike).OnClick();
            UI.hotkeys.hotkeys[0].OnClick();
            TestWorld.PressKey(UI.showSkillsKey);
            // All goblins were killed above, so this waits (by default up to 2000 frames) for the
            // first one to respawn.
            TestWorld.Until(() => !TestWorld.Goblins()[0].IsDead());
            var goblin = TestWorld.FaceAGoblin(me);
            var mana = me.Status.CurrentMana;
            CastPowerStrikeOn(goblin, HotKey);
            // The mana drop may be up to 0.2 below the usage cost, but never above it.
            Assert.InRange(mana - me.Status.CurrentMana, ExampleData.powerStrike.levels[0].usageMana - 0.2f, ExampleData.powerStrike.levels[0].usageMana);
        }

        [Fact]
        public void ALevelIsNotLearnedWithoutSkillPointsOrPastTheLastAndAHotKeyWaitsForTheRespawn()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = TestWorld.EnterMultiplayer("Hero", ExampleData.warrior);
            TestWorld.PressKey(UI.showSkillsKey);
            // The character has no skill points yet, so this learn must leave the level at 0.
            Learn(ExampleData.ironSkin);
            Assert.Equal(0, Entry(ExampleData.ironSkin).characterSkill.level);
            me.Status.SkillPoint = 2;
            Learn(ExampleData.ironSkin);
            // The second learn goes past the last level; the remaining point shows it was refused
            // without being spent.
            Learn(ExampleData.ironSkin);
            Assert.Equal(1, Entry(ExampleData.ironSkin).characterSkill.level);
            Assert.Equal(1, me.Status.SkillPoint);

            Entry(ExampleData.ironSkin).OnClick();
            UI.hotkeys.hotkeys[0].OnClick();
            // 100000 damage kills the player; the hotkey then must spend no mana and add no buff.
            me.ReceiveDamage(null, 100000, true);
            TestWorld.Run(2);
            var mana = me.Status.CurrentMana;
            HotKey();
            Assert.Equal(mana, me.Status.CurrentMana);
            Assert.Empty(me.Status.Buffs);
            UI.exit.OnClickRespawn();
            TestWorld.Run(2);
            HotKey();
            // After the respawn, the same slot casts and adds exactly one buff.
            Assert.Single(me.Status.Buffs);

            // Another character with Iron Skin on no hotkey: the slot's key casts nothing.
            UI.exit.OnClickExit();
            // Exit returns to the lobby; EnterWithSkills then hosts a new character whose hotkey
            // slots are empty.
            TestWorld.Until(() => TestWorld.Lobby.gameObject.activeInHierarchy);
            var other = EnterWithSkills(ExampleData.ironSkin);
            HotKey();
            Assert.Empty(other.Status.Buffs);
        }

        [Fact]
        public void ACastIsRefusedDuringTheCoolDownAndWithoutEnoughMana()
        {
            TestWorld.Start(HostType.Multiplayer);
            var me = EnterWithSkills(ExampleData.powerStrike);
            var goblin = TestWorld.FaceAGoblin(me);
            var usageMana = ExampleData.powerStrike.levels[0].usageMana;
            // The first cast starts the cooldown. The immediate second cast must move neither the
            // goblins' total hit points nor mana by more than 0.1.
            CastPowerStrikeOn(goblin);
            var hp = GoblinsHp();
            var mana = me.Status.CurrentMana;
            Cast();
            Assert.InRange(GoblinsHp(), hp - 0.1f, hp + 0.1f);
            Assert.InRange(me.Status.CurrentMana, mana - 0.1f, mana + 0.1f);

            // Waiting the full cooldown means the next refusal can only come from mana.
            TestWorld.Seconds(ExampleData.powerStrike.levels[0].coolDown);
            me.Status.CurrentMana = usageMana - 1;
            hp = GoblinsHp();
            Cast();
            Assert.InRange(GoblinsHp(), hp - 0.1f, hp + 0.1f);
            // Mana stays one below the cost, with at most 0.1 regained and nothing spent.
            Assert.InRange(me.Status.CurrentMana, usageMana - 1, usageMana - 0.9f);

            // Exactly the cost is enough, and the cast goes through.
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
            // Armour is a float, so it is compared to three decimals.
            Assert.Equal(armor + buff.addArmor, calculation.Armor, 3);
            Assert.Equal(str + buff.addStr, calculation.TotalStatusWithBuffs.statusStr);
            // Cast already waited 0.4 s, so after this wait more than the buff's duration has
            // passed.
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
            // The buff is built here rather than taken from data, so its type and 3 m range are
            // fixed: the other player at 2.5 m gets it, while the caster and the goblins get none.
            var buff = new SkillBuff { applyType = SkillBuff.BuffApplyType.NearbyEnemy, addArmor = -3, buffDuration = 10f, activeRange = 3f, applyRate = 1f };
            other.Teleport(me.transform.position + new Vector3(2.5f, 0f, 0f));
            // One frame lets the teleport settle before the buff measures distances.
            TestWorld.Run(1);
            me.ApplyBuffs(CharacterBuff.APPLIER_TYPE_SKILL, ExampleData.ironSkin.name, new[] { buff });
            Assert.Single(other.Status.Buffs);
            Assert.Empty(me.Status.Buffs);
            Assert.All(TestWorld.Goblins(), g => Assert.Empty(g.Status.Buffs));

            other.Teleport(me.transform.position + new Vector3(4f, 0f, 0f));
            TestWorld.Run(1);
            // This second buff, under another name, is applied with the other player at 4 m,
            // beyond the 3 m range. A single buff still held means this one added nothing; the
            // first buff's 10 s are not yet over.
            me.ApplyBuffs(CharacterBuff.APPLIER_TYPE_SKILL, ExampleData.powerStrike.name, new[] { buff });
            Assert.Single(other.Status.Buffs);
        }
    }
}
