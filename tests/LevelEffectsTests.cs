// Jobs 7-10 and 15-19: events acting on valuables, enemies, haul goal, spawns, charging station, fog and lights, grenades.
using System.Collections.Generic;
using System.Linq;
using BrutalREPO.Core;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;

namespace BrutalREPO.Tests
{
    public class LevelEffectsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Game.Begin resets the shared game before
        /// every test: single player, the loaded config, a whole player and no key held.
        /// </summary>
        public LevelEffectsTests() => Game.Begin();

        /// <summary>
        /// Finds every live object of the type, across the scenes loaded so far.
        /// </summary>
        private static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
        /// <summary>
        /// Builds setups from names alone, because the roster and its bans go only by
        /// EnemySetup.name.
        /// </summary>
        private static List<EnemySetup> Setups(params string[] names) => names.Select(n => new EnemySetup { name = n }).ToList();
        /// <summary>
        /// Gives the setup names that EnemyDirector.AmountSetup drew for the current level.
        /// </summary>
        private static string[] Roster => EnemyDirector.instance.enemyList.Select(s => s.name).ToArray();

        /// <summary>
        /// Each case gives the factor on price and the fragilityMultiplier the event sets. For
        /// example, losttransmitter turns the stub's first valuable, with a preset of 500, into
        /// 900, and makes it unbreakable (0).
        /// </summary>
        [Theory]
        [InlineData("here_live_bussisman", 1.45f, 1f)]
        [InlineData("tax_for_taxman", 1.15f, 1f)]
        [InlineData("reinforced_valuables", 1f, 0.8f)]
        [InlineData("silver_scrap", 1f, 0.7f)]
        [InlineData("carefully", 1.1f, 0.85f)]
        [InlineData("losttransmitter", 1.8f, 0f)]
        [InlineData("every_every_and_every", 3.05f, 0f)]
        public void Valuables_PriceAndFragilityFollowTheEventOnce(string id, float price, float fragility)
        {
            Game.EnterLevel(id);
            // Leaves out enemy-dropped valuables. In the stub level these are the two with index 6
            // and 7. They follow their own rules, as the coin test shows.
            var valuables = All<ValuableObject>().Where(v => v.GetComponent<EnemyValuable>() == null).ToArray();
            Assert.NotEmpty(valuables);
            foreach (var v in valuables)
            {
                Assert.Equal(v.valuePreset * price, v.dollarValueCurrent, 2);
                // The stub's DollarValueSetLogic returns early once dollarValueSet is true. A
                // second call must therefore leave the price as it is: the factor is applied once,
                // not compounded.
                v.DollarValueSetLogic();
                Assert.Equal(v.valuePreset * price, v.dollarValueCurrent, 2);
                Assert.Equal(fragility, v.GetComponent<PhysGrabObjectImpactDetector>().fragilityMultiplier, 3);
            }
        }

        [Fact]
        public void Valuables_LuckyCoinRaisesOnlyEnemyDropsBy50PercentAtTimes()
        {
            Game.EnterLevel("coin");
            // Two hundred drops make it near certain that both outcomes turn up, so the two
            // Contains checks below hold on almost every run.
            var drops = Enumerable.Range(0, 200).Select(i => LevelGenerator.SpawnValuable("Orb", 1000f, true, Vector3.zero)).ToList();
            var placed = Enumerable.Range(0, 60).Select(i => LevelGenerator.SpawnValuable("Vase", 1000f, false, Vector3.zero)).ToList();
            // One frame lets each new ValuableObject run Start, which sets its dollar value from
            // the preset.
            Engine.Step();
            Assert.All(placed, v => Assert.Equal(1000f, v.dollarValueCurrent));
            Assert.All(drops, v => Assert.Contains(v.dollarValueCurrent, new[] { 1000f, 1500f }));
            Assert.Contains(drops, v => v.dollarValueCurrent == 1500f);
            Assert.Contains(drops, v => v.dollarValueCurrent == 1000f);
        }

        [Fact]
        public void EnemyRoster_CountsFollowTheEvents()
        {
            Game.EnterLevel("less_resistance");
            // The stub draws 3 + 2 + 1 = 6 setups. less_resistance must leave between two and
            // five, and totalAmount must match the trimmed list.
            Assert.InRange(Roster.Length, 2, 5);
            Assert.Equal(Roster.Length, EnemyDirector.instance.totalAmount);
            Game.EnterLevel("every_every_and_every");
            // Twelve is twice the stub's six draws.
            Assert.Equal(12, Roster.Length);
            Assert.Equal(12, EnemyDirector.instance.totalAmount);
            Game.EnterLevel("we_die_in_the_dark");
            Assert.Equal(12, Roster.Length);
            // The enemies really spawned must match the doubled roster, not only the list.
            Assert.Equal(12, All<EnemyHealth>().Length);

            // A single enemy is never removed.
            Game.EnterLevel("less_resistance", () => { EnemyDirector.instance.amountDifficulty1 = 1; EnemyDirector.instance.amountDifficulty2 = EnemyDirector.instance.amountDifficulty3 = 0; });
            Assert.Single(Roster);
            Assert.Equal(1, EnemyDirector.instance.totalAmount);
        }

        [Fact]
        public void EnemyRoster_BansRemoveTheirSetupsWithAFallBack()
        {
            // The pools are replaced before generation, so each banned name is sure to be drawn.
            // With the default amounts, six setups are drawn from pools of two, one and one.
            foreach (var (id, banned) in new[] { ("no_blind_dudes", "Hunter"), ("no_dogs", "Elsa"), ("no_childrens", "Gnome"), ("no_childrens", "Shadow") })
            {
                Game.EnterLevel(id, () =>
                {
                    EnemyDirector.instance.enemiesDifficulty1 = Setups("Enemy - Gnome", "Enemy - Shadow");
                    EnemyDirector.instance.enemiesDifficulty3 = Setups("Enemy - Hunter");
                    EnemyDirector.instance.enemiesDifficulty2 = Setups("Enemy - Elsa");
                });
                Assert.DoesNotContain(Roster, n => n.Contains(banned));
                Assert.Equal(Roster.Length, EnemyDirector.instance.totalAmount);
            }
            // Every drawn setup banned: one other setup of the pools stays.
            Game.EnterLevel("no_blind_dudes", () =>
            {
                // With difficulty 3 set to zero, every drawn setup is a Hunter and all are banned.
                // The one left must be Robe, taken from the difficulty 3 pool even though its
                // amount is zero.
                EnemyDirector.instance.enemiesDifficulty1 = EnemyDirector.instance.enemiesDifficulty2 = Setups("Enemy - Hunter");
                EnemyDirector.instance.enemiesDifficulty3 = Setups("Enemy - Robe");
                EnemyDirector.instance.amountDifficulty3 = 0;
            });
            Assert.Equal(new[] { "Enemy - Robe" }, Roster);
            Assert.Equal(1, EnemyDirector.instance.totalAmount);
        }

        [Fact]
        public void EnemyRoster_EachGuaranteedMobIsAddedOrWarnedAbout()
        {
            // Each Bad-tier event that names a guaranteed enemy must add it to the roster.
            foreach (var ev in EventTable.Bad.Where(e => e.ForceSpecificEnemyExactName != null))
            {
                Game.EnterLevel(ev.Id);
                Assert.Contains(ev.ForceSpecificEnemyExactName, Roster);
                // Seven is the stub's six draws plus the forced enemy.
                Assert.Equal(7, EnemyDirector.instance.totalAmount);
            }
            // When no pool holds the forced setup, none is added and a warning naming it is
            // logged.
            Game.EnterLevel("tick_tick_tick", () => EnemyDirector.instance.enemiesDifficulty1 = Setups("Enemy - Gnome"));
            Assert.DoesNotContain("Enemy - Tick", Roster);
            Assert.Contains("[Warning:BrutalREPO] [BrutalREPO] ForceSpecificEnemyExactName=\"Enemy - Tick\"", Game.TakeOutput());
        }

        /// <summary>
        /// Each case gives the health, NavMeshAgent speed and HurtCollider damage the event sets.
        /// The stub's own values are 100 health and 20 damage; the 3.5 speed is taken as the base
        /// here.
        /// </summary>
        [Theory]
        [InlineData("the_weakest_of_today", 50, 3.5f, 20)]
        [InlineData("strongerthanyesterday", 150, 3.5f, 20)]
        [InlineData("losttransmitter", 200, 7f, 40)]
        [InlineData("oceanblood", 500, 7f, 20)]
        [InlineData("carefully", 100, 3.5f, 25)]
        public void EnemyStats_HealthSpeedAndDamageFollowTheEvent(string id, int health, float speed, int damage)
        {
            Game.EnterLevel(id);
            Assert.NotEmpty(All<EnemyHealth>());
            foreach (var enemy in All<EnemyHealth>())
            {
                Assert.Equal(health, enemy.health);
                Assert.Equal(speed, enemy.GetComponent<NavMeshAgent>().speed);
                // Acceleration scales with speed from a base of 8 at 3.5. So a speed of 7 must
                // give 16.
                Assert.Equal(speed / 3.5f * 8f, enemy.GetComponent<NavMeshAgent>().acceleration);
                Assert.Equal(damage, enemy.GetComponent<HurtCollider>().playerDamage);
                // Stat events must not turn off the valuable drop, which only wheres_my_grade
                // does.
                Assert.True(enemy.spawnValuable);
            }
        }

        [Fact]
        public void EnemyStats_NoOrbsAndDarkenedMaterials()
        {
            Game.EnterLevel("wheres_my_grade");
            Assert.All(All<EnemyHealth>(), e => Assert.False(e.spawnValuable));
            Game.EnterLevel("we_die_in_the_dark");
            // Darkened means every channel is below about 0.2, including the stub's red second
            // material (0.8, 0.2, 0.2).
            foreach (var material in All<EnemyHealth>().SelectMany(e => e.GetComponent<Renderer>().materials))
                Assert.True(material.color.r < 0.19f && material.color.g < 0.19f && material.color.b < 0.21f, material.color.ToString());
        }

        [Fact]
        public void Overpower_PlayersDealHalfAgainAsMuchDamage()
        {
            Game.EnterLevel("overpower");
            var enemy = All<EnemyHealth>().First();
            enemy.Hurt(10, Vector3.zero);
            // healthCurrent starts at health, so a hit of 10 must take 15 away: 10 times 1.5.
            Assert.Equal(enemy.health - 15, enemy.healthCurrent);
        }

        /// <summary>
        /// The stub level asks for a goal of 20000. nothing keeps it, extraction_boost halves it,
        /// and taxman_support brings it to 85 %.
        /// </summary>
        [Theory]
        [InlineData("extraction_boost", 10000)]
        [InlineData("taxman_support", 17000)]
        [InlineData("nothing", 20000)]
        public void HaulGoal_FollowsTheEvent(string id, int goal)
        {
            Game.EnterLevel(id);
            Assert.Equal(goal, RoundDirector.instance.haulGoal);
        }

        [Fact]
        public void Supplies_ThreeAllowedItemsNearThePlayerThreeSecondsAfterGeneration()
        {
            // Item types the supply drop may never pick.
            var excluded = new[] { SemiFunc.itemType.vehicle, SemiFunc.itemType.player_upgrade, SemiFunc.itemType.item_upgrade, SemiFunc.itemType.healthPack, SemiFunc.itemType.power_crystal };
            var items = StatsManager.instance.itemDictionary.Values;
            var purchased = StatsManager.instance.itemsPurchased;
            Game.EnterLevel("supples");
            // At 2.5 s nothing has been handed out yet; by 3.5 s three items must be. Running five
            // more seconds checks that the drop happens once per level.
            Engine.Run(2.5f);
            Assert.Empty(purchased);
            Engine.Run(1f);
            Assert.Equal(3, purchased.Values.Sum());
            Assert.All(purchased.Keys, name => Assert.DoesNotContain(StatsManager.instance.itemDictionary[name].itemType, excluded));
            Engine.Run(5f);
            Assert.Equal(3, purchased.Values.Sum());

            // Items already at their max amount are left out; none left: a warning.
            purchased.Clear();
            // Every item but the sword is set to its max amount, so the sword is the only one that
            // can be picked.
            foreach (var item in items.Where(i => i.name != "Item Melee Sword")) purchased[item.name] = item.maxAmount;
            purchased["Item Melee Sword"] = 1; // two left before its max: no third
            Game.EnterLevel("supples");
            Engine.Run(4f);
            // The sword goes from 1 to 3, not 4, because the drop stops at its max.
            Assert.Equal(3, purchased["Item Melee Sword"]);
            // Now every item is at its max, so the event hands out nothing and logs a warning.
            Game.EnterLevel("supples");
            Engine.Run(4f);
            Assert.Contains("[Warning:BrutalREPO] [BrutalREPO] Supples!", Game.TakeOutput());
        }

        [Fact]
        public void Semiscouters_AVehicleTwoMetresInFrontOfThePlayerOncePerRoll()
        {
            Game.EnterLevel("semiscouters");
            Engine.Run(4f);
            var scooter = All<PhysGrabObject>().Single(o => o.gameObject.name == "Item Vehicle Semiscooter(Clone)");
            Assert.Equal(2f, Vector3.Distance(scooter.transform.position, PlayerAvatar.instance.transform.position), 3);
            Assert.Equal(1, StatsManager.instance.itemsPurchased["Item Vehicle Semiscooter"]);
            // A second roll of the event on the next level logs a warning instead.
            Game.EnterLevel("semiscouters");
            Engine.Run(4f);
            Assert.Contains("[Warning:BrutalREPO] [BrutalREPO] Semiscouters!", Game.TakeOutput());
        }

        [Fact]
        public void ExtraPower_FillsTheChargingStation()
        {
            Game.EnterLevel("extra_power");
            var station = All<ChargingStation>().Single();
            // The stub station starts at 30 of 100: chargeFloat 0.3 and 3 of 10 segments. The
            // event must raise this to 100, 1.0 and all 10 segments.
            Assert.Equal(100, station.chargeTotal);
            Assert.Equal(station.chargeSegments, station.chargeSegmentCurrent);
            Assert.Equal(1f, station.chargeFloat);
        }

        [Theory]
        [InlineData("i_didnt_see_my_friend", 10f)]
        [InlineData("we_die_in_the_dark", 6f)]
        [InlineData("oceanblood", 8f)]
        [InlineData("trick_or_treat", 12f)]
        public void Fog_TheEventsDistanceReachesTheRenderSettings(string id, float distance)
        {
            Game.EnterLevel(id);
            // An extra frame lets the stub EnvironmentDirector.Update copy the event's fog onto
            // RenderSettings. Without it, the stub's 60 m end distance would still show.
            Engine.Step();
            Assert.Equal(distance, RenderSettings.fogEndDistance);
            Assert.Equal(id == "oceanblood" ? new Color(0.3f, 0f, 0.04f) : Color.black, RenderSettings.fogColor);
        }

        [Fact]
        public void Fog_TheDensestActiveEventWins()
        {
            Game.EnterLevel("nothing");
            // Replaces the active events as a guest does. The 10 m fog of i_didnt_see_my_friend is
            // denser than the 12 m of trick_or_treat, so it must win.
            EventState.SetActive(Game.Events("trick_or_treat", "i_didnt_see_my_friend"));
            Engine.Step();
            Engine.Step();
            Assert.Equal(10f, RenderSettings.fogEndDistance);
        }

        [Fact]
        public void Darkness_NearBlackAmbientLightsDimmedOncePerRollAndCrouchDiagnostics()
        {
            Game.EnterLevel("darkness");
            // Ten seconds of frames give the dimming time to reach all six stub lamps. The
            // intensity check proves it was applied once and not stacked.
            Engine.Run(10f, 0.5f);
            Assert.True(RenderSettings.ambientLight.r < 0.05f && RenderSettings.ambientLight.b < 0.05f);
            Assert.All(All<PropLight>(), p => Assert.Equal(0.3f, p.lightComponent.intensity, 4));
            Game.TakeOutput();
            // Three frames with two crouch changes must give two diagnostic lines, one per change
            // of state.
            PlayerController.instance.Crouching = true;
            Engine.Step();
            PlayerController.instance.Crouching = false;
            Engine.Step();
            Engine.Step();
            Assert.Equal(2, Game.TakeOutput().Split("[DARKDIAG] crouching=").Length - 1);
        }

        [Fact]
        public void WeDieInTheDark_TheLightManagersBlackoutRunsOncePerRoll()
        {
            Game.EnterLevel("we_die_in_the_dark");
            Engine.Run(10f, 0.5f);
            // The stub's TurnOffLights switches off one light a frame, so all six must be dark by
            // now. Only one log line may appear for the roll.
            Assert.All(All<PropLight>(), p => Assert.False(p.lightComponent.enabled));
            Assert.Single(Game.TakeOutput().Split('\n'), l => l.Contains("We die in the dark:"));
            Assert.True(RenderSettings.ambientLight.r < 0.05f);
        }

        [Fact]
        public void Lights_RedForOceanbloodCyclingForPartyAndRedWinsOverParty()
        {
            var red = new Color(1f, 0.08f, 0.05f);
            Game.EnterLevel("party_time");
            Engine.Step();
            var before = All<PropLight>().Select(p => p.lightComponent.color).ToArray();
            Engine.Run(1f);
            var after = All<PropLight>().Select(p => p.lightComponent.color).ToArray();
            // Party colours must change on every light within a second.
            Assert.All(before.Zip(after), pair => Assert.NotEqual(pair.First, pair.Second));

            Game.EnterLevel("oceanblood");
            // With both events active, each light must end up the oceanblood red, whatever
            // party_time sets.
            EventState.SetActive(Game.Events("oceanblood", "party_time"));
            Engine.Run(2f);
            Assert.All(All<PropLight>(), p => Assert.Equal(red, p.lightComponent.color));
        }

        [Fact]
        public void Grenades_SpawnedArmedNearThePlayerAboutOnePercentASecond()
        {
            Game.EnterLevel("boooom");
            // At about one percent a second, 1500 s should give about fifteen grenades. The wide
            // range 1 to 60 keeps the randomness from failing the test.
            Engine.Run(1500f, 1f);
            var grenades = All<ItemGrenade>();
            Assert.InRange(grenades.Length, 1, 60);
            foreach (var grenade in grenades)
            {
                Assert.True(grenade.isSpawnedGrenade);
                // Each grenade must be armed: marked as spawned, with a 2-3 s fuse, toggled on,
                // and placed 0.5-1 m from the player.
                Assert.InRange(grenade.tickTime, 2f, 3f);
                Assert.True(grenade.GetComponent<ItemToggle>().toggleState);
                Assert.InRange(Vector3.Distance(grenade.transform.position, PlayerAvatar.instance.transform.position), 0.5f, 1f);
            }
        }
    }
}
