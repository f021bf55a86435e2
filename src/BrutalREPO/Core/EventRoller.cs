using System;
using System.Collections.Generic;

namespace BrutalREPO.Core
{
    /// <summary>Rolling the events that are active for the next level. The tier is picked with the configured weights, and then an event is picked from the tier's pool by its weight within the tier.</summary>
    internal static class EventRoller
    {
        private static readonly Random Rng = new Random();

        private static readonly EventTier[] LevelTiers = new[]
        {
            EventTier.VeryGood, EventTier.Good, EventTier.Pleasant, EventTier.Neutral,
            EventTier.Unfortunate, EventTier.Bad, EventTier.ReallyBad, EventTier.TooMuchBad
        };

        /// <summary>Rolls several distinct events at once, at most one per exclusivity group.</summary>
        public static List<ChaosEvent> RollMultiple(int minCount, int baseMaxCount, int absoluteMaxCount, float extraEventChance, Func<EventTier, float> weightOf)
        {
            // Swapping the bounds keeps a misconfigured pair where the minimum is above the
            // maximum from failing. Rng.Next would throw if low were above high.
            var low = Math.Min(minCount, baseMaxCount);
            var high = Math.Max(minCount, baseMaxCount);
            // The upper bound of Rng.Next is exclusive, hence the +1. For example, min 1, base max
            // 3 and absolute max 4 give a count of 1 to 3.
            var count = Math.Min(Rng.Next(low, high + 1), absoluteMaxCount);
            // The extra event may only push the count up to the absolute cap, never past it.
            if (count < absoluteMaxCount && Rng.NextDouble() < extraEventChance)
                count++;

            var result = new List<ChaosEvent>();
            var usedIds = new HashSet<string>();
            var usedExclusivityGroups = new HashSet<string>();
            // There are 40 tries per wanted event, so repeated duplicates or exclusivity clashes
            // cannot loop forever. The result may then hold fewer than count events.
            var maxAttempts = count * 40;
            for (var attempts = 0; result.Count < count && attempts < maxAttempts; attempts++)
            {
                var candidate = RollOne(weightOf);
                if (candidate == null || usedIds.Contains(candidate.Id)) continue;
                // A null or empty group means the event clashes with nothing.
                if (!string.IsNullOrEmpty(candidate.ExclusivityGroup) && usedExclusivityGroups.Contains(candidate.ExclusivityGroup)) continue;
                usedIds.Add(candidate.Id);
                if (!string.IsNullOrEmpty(candidate.ExclusivityGroup)) usedExclusivityGroups.Add(candidate.ExclusivityGroup);
                result.Add(candidate);
            }
            return result;
        }

        /// <summary>Tries to roll a shop event with the given chance of it happening at all.</summary>
        public static List<ChaosEvent> RollShop(float chancePercent)
        {
            var result = new List<ChaosEvent>();
            var shopPool = EventTable.ShopOnly;
            // The chance is on a 0-100 scale. Since NextDouble is below 1, 0 never rolls and 100
            // always does.
            if (shopPool.Count == 0 || Rng.NextDouble() * 100 >= chancePercent) return result;
            result.Add(PickFromPool(shopPool));
            return result;
        }

        // A tier is picked by its weight among the non-empty ones, then an event is picked from that tier's pool.
        private static ChaosEvent RollOne(Func<EventTier, float> weightOf)
        {
            var totalWeight = 0f;
            foreach (var tier in LevelTiers)
            {
                if (EventTable.ForTier(tier).Count == 0) continue;
                // Negative weights count as 0, and empty tiers add nothing, so they can never be
                // chosen.
                totalWeight += Math.Max(0f, weightOf(tier));
            }
            if (totalWeight <= 0) return null;

            var pick = (float)(Rng.NextDouble() * totalWeight);
            var accumulated = 0f;
            // This fallback only applies if rounding leaves the pick above every sum. An empty
            // Neutral pool then yields null below.
            var chosenTier = EventTier.Neutral;
            foreach (var tier in LevelTiers)
            {
                if (EventTable.ForTier(tier).Count == 0 || weightOf(tier) <= 0f) continue;
                accumulated += weightOf(tier);
                if (pick <= accumulated) { chosenTier = tier; break; }
            }

            var pool = EventTable.ForTier(chosenTier);
            return pool == null || pool.Count == 0 ? null : PickFromPool(pool);
        }

        // Each event is picked by its weight within the tier.
        private static ChaosEvent PickFromPool(List<ChaosEvent> pool)
        {
            if (pool.Count == 1) return pool[0];
            var totalWeight = 0f;
            // The floor keeps the total above zero and leaves zero-weight events a tiny chance.
            // With weights 0 and 1, that is 0.0001 against 1.
            foreach (var e in pool) totalWeight += Math.Max(0.0001f, e.WeightInTier);
            var pick = (float)(Rng.NextDouble() * totalWeight);
            var accumulated = 0f;
            foreach (var e in pool)
            {
                accumulated += Math.Max(0.0001f, e.WeightInTier);
                if (pick <= accumulated) return e;
            }
            // This is reached only when float rounding puts the pick past the final sum.
            return pool[pool.Count - 1];
        }
    }
}
