using System;
using System.Collections.Generic;

namespace BrutalREPO.Core
{
    /// <summary>The events of the current level and the multipliers derived from them.</summary>
    internal static class EventState
    {
        public static List<ChaosEvent> Active { get; private set; } = new List<ChaosEvent>();

        /// <summary>Bumped on every SetActive, so a change of the active events can be noticed.</summary>
        public static int RollId { get; private set; }

        /// <summary>The victim of a steal roll, chosen when the events were rolled. Null for an ordinary level.</summary>
        public static string StealVictimSteamId { get; private set; }

        /// <summary>The seed that picks each event's display name (PickDisplayName), drawn when the events were rolled. 0 in the main menu.</summary>
        public static int NameSeed { get; private set; }

        public static void SetActive(List<ChaosEvent> events, string stealVictimSteamId = null, int nameSeed = 0)
        {
            // A null list becomes empty, so every aggregate below starts from its neutral value, 1
            // or 0.
            Active = events ?? new List<ChaosEvent>();
            StealVictimSteamId = stealVictimSteamId;
            NameSeed = nameSeed;
            // This is bumped even when the same events are set again, so watchers compare the id
            // rather than the list.
            RollId++;
        }

        /// <summary>True if any event is active.</summary>
        public static bool HasAnyEffect => Active.Count > 0;

        // The three tiers with per-event scaling from the config.
        private static readonly EventTier[] ScaledTiers = new[] { EventTier.Bad, EventTier.ReallyBad, EventTier.TooMuchBad };

        // (price percent, durability percent, fragility percent)
        private static (float, float, float) ScalingFor(EventTier tier)
        {
            switch (tier)
            {
                case EventTier.Bad: return (Plugin.BadPricePercent.Value, Plugin.BadDurabilityPercent.Value, Plugin.BadFragilityPercent.Value);
                case EventTier.ReallyBad: return (Plugin.ReallyBadPricePercent.Value, Plugin.ReallyBadDurabilityPercent.Value, Plugin.ReallyBadFragilityPercent.Value);
                case EventTier.TooMuchBad: return (Plugin.TooMuchBadPricePercent.Value, Plugin.TooMuchBadDurabilityPercent.Value, Plugin.TooMuchBadFragilityPercent.Value);
                // Tiers outside ScaledTiers get no per-event scaling.
                default: return (0f, 0f, 0f);
            }
        }

        private static int CountOfTier(EventTier tier)
        {
            var count = 0;
            foreach (var e in Active) if (e.Tier == tier) count++;
            return count;
        }

        /// <summary>Total valuable price multiplier of every active event, including the per-event scaling of the three scaled tiers.</summary>
        public static float ValuablePriceMultiplier
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.ValuableValueMultiplier;
                foreach (var tier in ScaledTiers)
                {
                    var n = CountOfTier(tier);
                    // The configured value is added to 1 and compounded once per event of the
                    // tier. With 0.1 and two Bad events, that gives 1.1^2 = 1.21 on top of the
                    // events' own multipliers.
                    if (n > 0) result *= (float)Math.Pow(1f + ScalingFor(tier).Item1, n);
                }
                return result;
            }
        }

        /// <summary>The total valuable fragility multiplier, with the per-event scaling (1 + percent per event) applied on top.</summary>
        public static float ValuableFragilityMultiplierAggregate
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.ValuableFragilityMultiplier;
                foreach (var tier in ScaledTiers)
                {
                    var n = CountOfTier(tier);
                    // The clamp stops the base from going negative. A value of -1 or lower makes
                    // the whole fragility multiplier 0.
                    if (n > 0) result *= (float)Math.Pow(Math.Max(0f, 1f + ScalingFor(tier).Item3), n);
                }
                return result;
            }
        }

        /// <summary>The durability shown on valuables: the inverse of the events' fragility, with the per-event durability scaling applied on top.</summary>
        public static float ValuableDurabilityDisplay
        {
            get
            {
                var effectFragility = 1f;
                foreach (var e in Active) effectFragility *= e.ValuableFragilityMultiplier;
                // A zero or negative product would divide by zero or flip the sign, so it shows 1
                // instead. A fragility of 2 shows a durability of 0.5.
                var result = effectFragility <= 0f ? 1f : 1f / effectFragility;
                foreach (var tier in ScaledTiers)
                {
                    var n = CountOfTier(tier);
                    // Durability uses its own configured value (Item2), not the fragility one, so
                    // the two can scale differently.
                    if (n > 0) result *= (float)Math.Pow(1f + ScalingFor(tier).Item2, n);
                }
                return result;
            }
        }

        /// <summary>Total item cost multiplier of every active event.</summary>
        public static float ShopPriceMultiplier
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.ShopPriceMultiplier;
                return result;
            }
        }

        /// <summary>Total extraction money multiplier of every active event.</summary>
        public static float ExtractionMoneyMultiplier
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.ExtractionMoneyMultiplier;
                return result;
            }
        }

        /// <summary>Extra dollars added to the extraction total - can be negative.</summary>
        public static float ExtractionBonusDollars
        {
            get
            {
                var result = 0f;
                // This is a plain sum, so it is 0 with no active events, and penalties offset
                // bonuses.
                foreach (var e in Active) result += e.ExtractionBonusDollars;
                return result;
            }
        }

        /// <summary>True if any active event takes the extraction money away completely.</summary>
        public static bool NoExtractionMoney
        {
            get { foreach (var e in Active) if (e.NoExtractionMoney) return true; return false; }
        }

        /// <summary>Total movement speed multiplier of the events while carrying a valuable.</summary>
        public static float CarryingValuableSpeedMultiplier
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.CarryingValuableSpeedMultiplier;
                return result;
            }
        }

        /// <summary>The shortest time limit of the active events in seconds, or 0 if no active event sets a time limit.</summary>
        public static float TimeLimitSeconds
        {
            get
            {
                var result = 0f;
                foreach (var e in Active)
                    if (e.TimeLimitSeconds > 0 && (result <= 0 || e.TimeLimitSeconds < result)) result = e.TimeLimitSeconds;
                return result;
            }
        }

        /// <summary>True if any active event is a trick-or-treat event.</summary>
        public static bool TrickOrTreatActive
        {
            get { foreach (var e in Active) if (e.TrickOrTreat) return true; return false; }
        }

        /// <summary>Total valuable count multiplier of every active event.</summary>
        public static float ValuableCountMultiplier
        {
            get
            {
                var result = 1f;
                foreach (var e in Active) result *= e.ValuableCountMultiplier;
                return result;
            }
        }
    }
}
