// Jobs 1-5 and 21 (single player): load, level roll, shop and menu, debug forcing, panel, Trick or Treat.
using System.Linq;
using System.Text.RegularExpressions;
using BrutalREPO.Core;
using BrutalREPO.UI;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BrutalREPO.Tests
{
    public class LoadAndRollTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so Game.Begin() runs again
        /// before each one and no test depends on what another left behind.
        /// </summary>
        public LoadAndRollTests() => Game.Begin();

        [Fact]
        public void Load_WritesEverySettingReadsTheEditedOneCreatesThePanelAndPatchesAll()
        {
            // The pattern needs the default-value comment line directly above each key line, both
            // ended by "\n"; group 1 is the default, group 2 the key and group 3 the value
            // written, and one match is expected per setting.
            var settings = Regex.Matches(Game.ConfigAtLoad, @"# Default value: (.*)\n(\w+) = (.*)\n");
            Assert.Equal(26, settings.Count);
            // IntervalSeconds is left out because its written value is the edited one, which is
            // expected to be read back as 30 through Plugin.TrickIntervalSeconds, not the default.
            Assert.All(settings.Where(m => m.Groups[2].Value != "IntervalSeconds"), m => Assert.Equal(m.Groups[1].Value, m.Groups[3].Value));
            Assert.Contains("[TrickOrTreat]", Game.ConfigAtLoad);
            Assert.Equal(30f, Plugin.TrickIntervalSeconds.Value);
            Assert.Single(Object.FindObjectsOfType<ChaosPanelUI>());
            // Counts every method Harmony reports as patched in the process, so adding or removing
            // any patch changes this number.
            Assert.Equal(20, Harmony.GetAllPatchedMethods().Count());
            Assert.DoesNotContain("PatchAll()", Game.LoadOutput);
            Assert.Contains("[Info   :BrutalREPO] BrutalREPO v0.15.0 loaded.", Game.LoadOutput);
        }

        [Fact]
        public void LevelRoll_CountsGroupsAndWeightsFollowTheConfig()
        {
            // With min and base max at 2, the ceiling at 3 and ExtraEventChance at 1, every roll
            // is expected to reach 3 distinct events; zeroing the four upper weights leaves only
            // Bad and worse tiers to draw.
            Game.Set(Plugin.MinActiveEvents, 2);
            Game.Set(Plugin.BaseMaxActiveEvents, 2);
            Game.Set(Plugin.AbsoluteMaxActiveEvents, 3);
            Game.Set(Plugin.ExtraEventChance, 1f);
            foreach (var weight in new[] { Plugin.WeightVeryGood, Plugin.WeightGood, Plugin.WeightPleasant, Plugin.WeightNeutral })
                Game.Set(weight, 0f);
            // Twenty-five rolls make it likely that a random draw breaking distinctness, the tier
            // floor or the one-event-per-exclusivity-group rule shows up.
            for (var level = 0; level < 25; level++)
            {
                Game.EnterLevel();
                var events = EventState.Active;
                Assert.Equal(3, events.Select(e => e.Id).Distinct().Count());
                Assert.All(events, e => Assert.True(e.Tier >= EventTier.Bad, e.Id));
                // Events without an ExclusivityGroup are dropped first, so only two events sharing
                // the same non-null group count as a clash.
                var groups = events.Where(e => e.ExclusivityGroup != null).Select(e => e.ExclusivityGroup).ToList();
                Assert.Equal(groups.Count, groups.Distinct().Count());
            }
            // With no chance of an extra event and the ceiling lowered to 2, the roll is expected
            // to give exactly the base count of 2.
            Game.Set(Plugin.ExtraEventChance, 0f);
            Game.Set(Plugin.AbsoluteMaxActiveEvents, 2);
            Game.EnterLevel();
            Assert.Equal(2, EventState.Active.Count);
            // A base range above the ceiling still stops at AbsoluteMaxActiveEvents.
            Game.Set(Plugin.MinActiveEvents, 3);
            Game.Set(Plugin.BaseMaxActiveEvents, 3);
            Game.EnterLevel();
            Assert.Equal(2, EventState.Active.Count);
        }

        [Fact]
        public void ShopAndMenu_ShopEventsScaleThePricesOnceAndTheMenuClearsEvents()
        {
            Game.EnterShop("discounts");
            // Each shop entry is expected to set the multiplier afresh rather than stacking on the
            // last one, and only inflation may remain active after the second entry.
            Assert.Equal(3f, ShopManager.instance.itemValueMultiplier, 3);
            Game.EnterShop("inflation");
            Assert.Equal(new[] { "inflation" }, Game.ActiveIds);
            Assert.Equal(5.4f, ShopManager.instance.itemValueMultiplier, 3);

            // A shop-only weight of 100 makes the single shop roll a shop-only event; with the
            // weight at 0 the shop roll comes back empty.
            Game.Set(Plugin.WeightShopOnly, 100f);
            Game.EnterShop();
            Assert.Equal(EventTier.ShopOnly, Assert.Single(EventState.Active).Tier);
            Game.Set(Plugin.WeightShopOnly, 0f);
            Game.EnterShop();
            Assert.Empty(EventState.Active);

            Game.EnterLevel("karma");
            // Leaving through ChangeLevel and one engine step is expected to clear the events the
            // karma level brought.
            RunManager.instance.ChangeLevel(false, true);
            Engine.Step();
            Assert.Empty(EventState.Active);
        }

        [Fact]
        public void DebugForce_GivesExactlyThatEventAndWritesTheFlagBackFalse()
        {
            Game.EnterLevel("darkness");
            Assert.Equal(new[] { "darkness" }, Game.ActiveIds);
            Assert.False(Plugin.DebugModeEnabled.Value);
            // Reading the file confirms that the reset of DebugModeEnabled was saved to disk, not
            // only changed in memory.
            Assert.Contains("DebugModeEnabled = false", System.IO.File.ReadAllText(Game.ConfigPath));
        }

        [Fact]
        public void DebugForce_FallsBackToANormalRoll()
        {
            // Unknown id: a warning, a normal roll, the flag reset.
            Game.EnterLevel("no_such_event");
            // An id the event table does not know logs a warning, still yields a non-empty normal
            // roll and clears the flag.
            Assert.Contains("[Warning:BrutalREPO]", Game.TakeOutput());
            Assert.NotEmpty(EventState.Active);
            Assert.False(Plugin.DebugModeEnabled.Value);

            // A shop-only id on a level, or a level id in the shop: a normal roll, the flag kept.
            Game.EnterLevel("discounts");
            // discounts is shop-only, so it is not applied on a level, and the flag stays true
            // because the forced id was never used.
            Assert.DoesNotContain(EventState.Active, e => e.Tier == EventTier.ShopOnly);
            Assert.True(Plugin.DebugModeEnabled.Value);
            // darkness is a level event, so forcing it before a shop visit must give a normal shop
            // roll without it, again keeping the flag.
            Game.Force("darkness");
            Game.EnterShop();
            Assert.DoesNotContain("darkness", Game.ActiveIds);
            Assert.True(Plugin.DebugModeEnabled.Value);
        }

        [Fact]
        public void Panel_ShownWhileTheKeyIsHeldWithTheSeededNamesInTierColours()
        {
            // Both lookups pass includeInactive true, because the panel object is hidden while the
            // key is up.
            var panel = Object.FindObjectsOfType<ChaosPanelUI>().Single().transform;
            var panelObject = panel.GetComponentsInChildren<Transform>(true).Single(t => t.gameObject.name == "Panel").gameObject;
            var text = panel.GetComponentsInChildren<UnityEngine.UI.Text>(true).Single(t => t.gameObject.name == "Text");

            // ChangeLevel empties the events before the key is held, so the text is expected to
            // show its no-events line.
            RunManager.instance.ChangeLevel(false, true);
            Engine.Hold(KeyCode.K);
            Engine.Step();
            Assert.True(panelObject.activeSelf);
            Assert.Contains("Нет активных событий", text.text);

            Game.EnterLevel("ur_time_is_gone");
            Engine.Step();
            var ev = EventState.Active.Single();
            // The expected name is picked with the current EventState.NameSeed, so the check holds
            // whichever alternate name that seed selects.
            Assert.Contains("<color=#8C0DBF>• " + ev.PickDisplayName(EventState.NameSeed) + "</color>", text.text);
            // The countdown may read 24 or 25 minutes, allowing for the time already stepped since
            // the level began.
            Assert.Matches(@"Time left: 2[45]:\d\d", text.text);
            Assert.Contains("Durablity Valuables: 2.05", text.text);
            Assert.Contains("Count Valuables: 1.00", text.text);
            Assert.Contains("Price Valuables: 3.05", text.text);

            Engine.Release(KeyCode.K);
            Engine.Step();
            Assert.False(panelObject.activeSelf);
        }

        [Fact]
        public void PickDisplayName_IsTheSameForASeedAndReachesEveryAltName()
        {
            EventTable.TryGetById("lit_energy", out var withAlts);
            // Seeds 0 to 199, deduplicated and sorted, must give exactly the alt names plus the
            // display name, so every name has to be reachable within that range.
            var names = Enumerable.Range(0, 200).Select(withAlts.PickDisplayName).Distinct().OrderBy(n => n);
            Assert.Equal(withAlts.AltNames.Append(withAlts.DisplayName).OrderBy(n => n), names);
            Assert.Equal(withAlts.PickDisplayName(77), withAlts.PickDisplayName(77));
            EventTable.TryGetById("karma", out var plain);
            // An event with no alt names returns its display name for every seed.
            Assert.All(Enumerable.Range(0, 50), seed => Assert.Equal("Good karma", plain.PickDisplayName(seed)));
        }

        [Fact]
        public void EventState_AggregatesMultiplyAcrossEventsWithTheTierScaling()
        {
            // The events are set directly, without a roll, so the aggregates come only from their
            // combined effects.
            EventState.SetActive(Game.Events("here_live_bussisman", "reinforced_valuables", "carefully", "hunger", "losttransmitter", "overtime", "spare_change"));
            // Two Bad events (+10 % price, -15 % fragility, +20 % durability each) and one ReallyBad (+80 %, clamped to 0, +35 %).
            Assert.Equal(1.45f * 1.1f * 1.1f * 1.8f, EventState.ValuablePriceMultiplier, 3);
            Assert.Equal(0f, EventState.ValuableFragilityMultiplierAggregate, 3);
            // Same rule for durability: 1.25 × 1.2 × 1.2 × 1.35 = 1.8 × 1.35 = 2.43.
            Assert.Equal(1.25f * 1.2f * 1.2f * 1.35f, EventState.ValuableDurabilityDisplay, 3);
            Assert.Equal(1.5f, EventState.ExtractionMoneyMultiplier);
            Assert.Equal(1500f, EventState.ExtractionBonusDollars);
            Assert.False(EventState.NoExtractionMoney);
        }

        [Fact]
        public void TrickOrTreat_SinglePlayerDrawsAnEffectEveryIntervalAndAppliesIt()
        {
            Game.EnterLevel("trick_or_treat");
            var player = PlayerAvatar.instance.playerHealth;
            // Starting from 60 makes a heal or a hurt visible; the final check accepts a changed
            // health or a speed multiplier of 1.5 or 0.5.
            player.health = 60;
            // 29 seconds in half-second steps stays below the 30-second interval read from the
            // config, so no draw may appear yet; 2 more seconds pass it.
            Engine.Run(29f, 0.5f);
            Assert.DoesNotMatch("Trick!|Treat!", Game.TakeOutput());
            Engine.Run(2f, 0.5f);
            Assert.Matches(@"\[UI\] (Trick|Treat)!", Game.TakeOutput());
            var speed = PlayerController.instance.overrideSpeedMultiplier;
            Assert.True(player.health != 60 || speed == 1.5f || speed == 0.5f);
        }
    }
}
