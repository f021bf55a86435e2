// Jobs 11-14 and 20: movement and controls, survival, roll-time player effects, run currency, time limit.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BrutalREPO.Tests
{
    public class PlayerEffectsTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each one starts from its own
        /// Game.Begin().
        /// </summary>
        public PlayerEffectsTests() => Game.Begin();

        /// <summary>
        /// Health, Controller and Currency read the current singletons on each access, so they
        /// follow a player spawned during a test.
        /// </summary>
        private static PlayerHealth Health => PlayerAvatar.instance.playerHealth;
        private static PlayerController Controller => PlayerController.instance;
        private static int Currency => SemiFunc.StatGetRunCurrency();

        /// <summary>
        /// Every public StatsManager field whose name starts with "playerUpgrade" is cast to
        /// Dictionary&lt;string, int&gt;, so a field with that prefix of another type would throw
        /// here.
        /// </summary>
        private static IEnumerable<Dictionary<string, int>> UpgradeDictionaries =>
            typeof(StatsManager).GetFields().Where(f => f.Name.StartsWith("playerUpgrade")).Select(f => (Dictionary<string, int>)f.GetValue(StatsManager.instance));

        /// <summary>
        /// With no argument the local player's levels are summed over all upgrade dictionaries,
        /// with one only that dictionary; a missing steamID counts as 0.
        /// </summary>
        private static int Upgrades(Dictionary<string, int> upgrades = null) =>
            (upgrades == null ? UpgradeDictionaries : new[] { upgrades }).Sum(d => d.TryGetValue(PlayerAvatar.instance.steamID, out var level) ? level : 0);

        [Fact]
        public void Movement_HasteAndFatApplyOncePerRollAndTheNextRollUndoesThem()
        {
            // A "nothing" roll first records the base walk and sprint speeds that later rolls are
            // measured against.
            Game.EnterLevel("nothing");
            float walk = Controller.MoveSpeed, sprint = Controller.SprintSpeed;
            Game.EnterLevel("haste");
            Engine.Run(1f);
            Assert.Equal(walk * 1.2f, Controller.MoveSpeed, 4);
            Assert.Equal(sprint * 1.2f, Controller.SprintSpeed, 4);
            Assert.Equal(sprint * 1.2f, Controller.playerOriginalSprintSpeed, 4);
            Game.EnterLevel("fat");
            // fat straight after haste gives walk × 0.9, not walk × 1.2 × 0.9, so each roll starts
            // from the base speed.
            Assert.Equal(walk * 0.9f, Controller.MoveSpeed, 4);
            Game.EnterLevel("nothing");
            Assert.Equal(walk, Controller.MoveSpeed, 4);
            Assert.Equal(sprint, Controller.SprintSpeed, 4);
        }

        /// <summary>
        /// Each case sets energy to from and runs one second in quarter-second steps: nothing goes
        /// 10 to 12, hunger 10 to 11, lit_energy 10 to 16, and lit_energy from 38 stops at 40.
        /// </summary>
        [Theory]
        [InlineData("lit_energy", 10f, 16f)]
        [InlineData("hunger", 10f, 11f)]
        [InlineData("nothing", 10f, 12f)]
        [InlineData("lit_energy", 38f, 40f)]
        public void Movement_EnergyRegenerationFollowsTheEventAndStopsAtEnergyStart(string id, float from, float to)
        {
            Game.EnterLevel(id);
            Controller.EnergyCurrent = from;
            Engine.Run(1f, 0.25f);
            Assert.Equal(to, Controller.EnergyCurrent, 3);
        }

        [Fact]
        public void Movement_TooWeightSlowsOnlyWhileHoldingAValuable()
        {
            // The first valuable found is put in the grab and slows to 0.65 after one step;
            // holding a sword prefab instead brings the multiplier back to 1 within half a second.
            Game.EnterLevel("tooweight");
            var grabber = PhysGrabber.instance;
            grabber.grabbed = true;
            grabber.grabbedPhysGrabObject = Object.FindObjectsOfType<ValuableObject>().First().GetComponent<PhysGrabObject>();
            Engine.Step();
            Assert.Equal(0.65f, Controller.overrideSpeedMultiplier);
            grabber.grabbedPhysGrabObject = Object.Instantiate(Resources.Load<GameObject>("Items/Item Melee Sword"), Vector3.zero, Quaternion.identity).GetComponent<PhysGrabObject>();
            Engine.Run(0.5f);
            Assert.Equal(1f, Controller.overrideSpeedMultiplier);
        }

        [Fact]
        public void Controls_RightIsLeftInvertsTheMouseX()
        {
            // The axis is set before the roll; the same raw 0.7 reads back negated under
            // right_is_left and unchanged after a "nothing" roll.
            Engine.SetAxis("Mouse X", 0.7f);
            Game.EnterLevel("right_is_left");
            Assert.Equal(-0.7f, InputManager.instance.GetMouseX());
            Game.EnterLevel("nothing");
            Assert.Equal(0.7f, InputManager.instance.GetMouseX());
        }

        [Fact]
        public void Survival_DodgeAvoidsAboutOneEnemyHitInSevenButNeverOtherDamage()
        {
            Game.EnterLevel("dodge");
            int dodged = 0;
            // A hit of 5 through the three-argument Hurt counts as dodged when health stays at
            // 100; one in seven of 400 is about 57, and 25 to 100 leaves room for chance.
            for (var i = 0; i < 400; i++)
            {
                Health.health = 100;
                Health.Hurt(5, false, 0);
                if (Health.health == 100) dodged++;
            }
            Assert.InRange(dodged, 25, 100);
            Assert.Contains("[UI] Dodge!", Game.TakeOutput());
            // Hits through the two-argument Hurt must never be dodged, each taking exactly 5.
            for (var i = 0; i < 200; i++)
            {
                Health.health = 100;
                Health.Hurt(5, false);
                Assert.Equal(95, Health.health);
            }
        }

        [Fact]
        public void Survival_OneChanceSavesFromTheFirstLethalHitOfTheRollOnly()
        {
            Game.EnterLevel("give_me_one_chance");
            Health.health = 10;
            // 50 damage at 10 health is lethal; the player is expected to survive at 50 with a
            // 2-second invincibleTimer.
            Health.Hurt(50, false, 0);
            Assert.False(PlayerAvatar.instance.deadSet);
            Assert.Equal(50, Health.health);
            Assert.Equal(2f, Health.invincibleTimer);
            Assert.Contains("[UI] Second chance!", Game.TakeOutput());
            // After 2.1 seconds that timer has run out, and the save is used up for this roll, so
            // the next lethal hit kills.
            Engine.Run(2.1f);
            Health.Hurt(80, false, 0);
            Assert.True(PlayerAvatar.instance.deadSet);
        }

        [Fact]
        public void Survival_HealthyHelpHealsThreeQuartersOfAPercentEveryTenSeconds()
        {
            Game.EnterLevel("healthy_help");
            Health.health = 50;
            // Nothing is healed in the first 9 seconds; by 41 seconds four ten-second ticks have
            // passed, and 4 × 0.75 = 3 gives 53, so fractional heals must add up across ticks.
            Engine.Run(9f, 0.5f);
            Assert.Equal(50, Health.health);
            Engine.Run(32f, 0.5f);
            Assert.Equal(53, Health.health);
        }

        [Fact]
        public void RollEffects_UpgradesAndHealsGoToTheLocalPlayerOncePerRoll()
        {
            var stats = StatsManager.instance;
            // Baselines are taken before the rolls: karma adds 1 strength and 2 health,
            // just_be_happy 2 stamina and 1 more health, extra_help one level in any upgrade.
            int strength = Upgrades(stats.playerUpgradeStrength), health = Upgrades(stats.playerUpgradeHealth);
            Game.EnterLevel("karma");
            Engine.Run(1f);
            Assert.Equal(strength + 1, Upgrades(stats.playerUpgradeStrength));
            Assert.Equal(health + 2, Upgrades(stats.playerUpgradeHealth));

            int energy = Upgrades(stats.playerUpgradeStamina);
            Game.EnterLevel("just_be_happy");
            Assert.Equal(energy + 2, Upgrades(stats.playerUpgradeStamina));
            Assert.Equal(health + 3, Upgrades(stats.playerUpgradeHealth));

            int all = Upgrades();
            Game.EnterLevel("extra_help");
            Assert.Equal(all + 1, Upgrades());

            // Each case first rolls "nothing" and sets health to 10, so only the named event's
            // heal is measured.
            foreach (var (id, healed) in new[] { ("fresh_start", 100), ("medic_arrived", 60) })
            {
                Game.EnterLevel("nothing");
                Health.health = 10;
                Game.EnterLevel(id);
                Assert.Equal(healed, Health.health);
            }
        }

        [Fact]
        public void RollEffects_ALocalPlayerJoiningAfterTheRollGetsThemWhenAdded()
        {
            // The local avatar is destroyed before the roll, so nobody can receive karma's upgrade
            // then; the spawned one gets it on the next step, and the later AddToStatsManagerRPC
            // must not give it twice.
            var old = PlayerAvatar.instance;
            int strength = Upgrades(StatsManager.instance.playerUpgradeStrength);
            Object.Destroy(old.gameObject);
            Game.EnterLevel("karma");
            var joined = PlayerAvatar.Spawn(old.steamID, old.playerName);
            Assert.Equal(strength, Upgrades(StatsManager.instance.playerUpgradeStrength));
            Engine.Step();
            Assert.Equal(strength + 1, Upgrades(StatsManager.instance.playerUpgradeStrength));
            joined.AddToStatsManagerRPC(old.playerName, old.steamID);
            Assert.Equal(strength + 1, Upgrades(StatsManager.instance.playerUpgradeStrength));
        }

        [Fact]
        public void RollEffects_TheStealVictimLosesOneOwnedLevelOrIsToldItOwnsNone()
        {
            // Two throw levels make sure the victim owns something, so exactly one level is lost
            // in total.
            StatsManager.instance.playerUpgradeThrow[PlayerAvatar.instance.steamID] = 2;
            int all = Upgrades();
            Game.EnterLevel("who_steal_my_upgrade");
            Assert.Equal(all - 1, Upgrades());

            // Removing the player from every upgrade dictionary leaves nothing to take; the roll
            // then logs its no-upgrades message and the total stays 0.
            foreach (var upgrades in UpgradeDictionaries) upgrades.Remove(PlayerAvatar.instance.steamID);
            Game.EnterLevel("who_steal_my_upgrade");
            Assert.Equal(0, Upgrades());
            Assert.Contains("Who steal my upgrade!!: у жертвы нет ни одного апгрейда", Game.TakeOutput());
        }

        [Fact]
        public void Currency_RollBonusAndExtractionGainsFollowTheEvents()
        {
            int before = Currency;
            Game.EnterLevel("mr_beast_gives_money");
            // The roll bonus is random, so only its range of 9 to 14 is checked.
            Assert.InRange(Currency - before, 9, 14);

            Game.EnterLevel("overtime");
            before = Currency;
            // Under overtime a completed extraction adds 15; under collector it adds nothing,
            // checked with a positive balance so a loss would show.
            Object.FindObjectOfType<ExtractionPoint>().StateComplete();
            Assert.Equal(before + 15, Currency);

            Game.EnterLevel("collector");
            before = Currency;
            Object.FindObjectOfType<ExtractionPoint>().StateComplete();
            Assert.Equal(before, Currency);
            Assert.True(before > 0);

            // $1500 a extraction, added in whole thousands as they add up.
            Game.EnterLevel("spare_change");
            before = Currency;
            Object.FindObjectOfType<ExtractionPoint>().StateComplete();
            // 1500 adds one thousand and carries 500; the next 1500 makes 2000 and adds two, so
            // the gains are 11 and then 12, 23 in total.
            Assert.Equal(before + 11, Currency);
            Object.FindObjectOfType<ExtractionPoint>().StateTaxReturn();
            Assert.Equal(before + 23, Currency);
        }

        [Fact]
        public void Currency_OnlyTheHostChangesIt()
        {
            PhotonNetwork.CurrentRoom = new Room();
            // The overtime roll happens as host; turning the flag off before the extraction leaves
            // a gain of 10 rather than the host's 15.
            PhotonNetwork.IsMasterClient = true;
            Game.EnterLevel("overtime");
            PhotonNetwork.IsMasterClient = false;
            int before = Currency;
            Object.FindObjectOfType<ExtractionPoint>().StateComplete();
            Assert.Equal(before + 10, Currency);
        }

        [Fact]
        public void TimeLimit_EndsTheRunAfter1500SecondsOnceWithACountdownInThePanel()
        {
            Game.EnterLevel("ur_time_is_gone");
            // After 1000 of the 1500 seconds the panel shows 500 seconds left, 08:20; 499 more
            // stay in the level, 2 more end the run, and 5 after that must not repeat the message.
            Engine.Run(1000f, 0.5f);
            Engine.Hold(KeyCode.K);
            Engine.Step();
            var text = Object.FindObjectsOfType<UnityEngine.UI.Text>().Single(t => t.gameObject.name == "Text");
            Assert.Contains("Time left: 08:20", text.text);
            Engine.Release(KeyCode.K);
            Engine.Run(499f, 0.5f);
            Assert.True(SemiFunc.RunIsLevel());
            Engine.Run(2f, 0.5f);
            Assert.Equal(RunManager.instance.levelMainMenu, RunManager.instance.levelCurrent);
            Engine.Run(5f, 0.5f);
            Assert.Single(Game.TakeOutput().Split('\n'), l => l.StartsWith("[UI] Ur time is gone"));
        }

        [Fact]
        public void TimeLimit_NoTimeOutOnceEveryExtractionPointIsCompleted()
        {
            Game.EnterLevel("ur_time_is_gone");
            // With the extraction point completed, 1600 seconds pass without the run ending or the
            // time-out message appearing.
            Object.FindObjectOfType<ExtractionPoint>().StateComplete();
            Engine.Run(1600f, 1f);
            Assert.True(SemiFunc.RunIsLevel());
            Assert.DoesNotContain("Ur time is gone", Game.TakeOutput());
        }
    }
}
