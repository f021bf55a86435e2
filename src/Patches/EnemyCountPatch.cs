/*
 * Reshapes the enemy list that EnemyDirector.AmountSetup has just built, according to the active
 * events. The three difficulty pools are merged into a list of known setups. The settings of every
 * event are combined: random count deltas are summed, multipliers are multiplied, and exact names
 * and banned substrings are collected. These are applied in a fixed order: add every type, add
 * exact matches, remove banned entries, apply the delta, then the multiplier. Finally totalAmount
 * is shifted by the net number added minus removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrutalREPO.Core;
using HarmonyLib;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(EnemyDirector))]
    internal static class EnemyCountPatch
    {
        /// <summary>
        /// One shared generator serves every call, for both delta rolls and random picks.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();

        [HarmonyPatch("AmountSetup")]
        [HarmonyPostfix]
        private static void AmountSetup_Postfix(EnemyDirector __instance)
        {
            if (!EventState.HasAnyEffect) return;

            var trav = Traverse.Create(__instance);
            var enemyList = trav.Field("enemyList").GetValue<List<EnemySetup>>();
            if (enemyList == null) return;

            var pool1 = trav.Field("enemiesDifficulty1").GetValue<List<EnemySetup>>();
            var pool2 = trav.Field("enemiesDifficulty2").GetValue<List<EnemySetup>>();
            var pool3 = trav.Field("enemiesDifficulty3").GetValue<List<EnemySetup>>();
            // A setup that appears in more than one pool is listed here once per pool.
            var allKnownSetups = new List<EnemySetup>();
            void AddPool(List<EnemySetup> pool)
            {
                if (pool == null) return;
                foreach (var e in pool) if (e != null) allKnownSetups.Add(e);
            }
            AddPool(pool1); AddPool(pool2); AddPool(pool3);

            bool forceAllTypes = false;
            int totalDelta = 0;
            float totalMult = 1f;
            var exactNames = new List<string>();
            var banNames = new List<string>();
            foreach (var ce in EventState.Active)
            {
                if (ce.ForceAllEnemyTypes) forceAllTypes = true;
                if (ce.EnemyCountDeltaMin != 0 || ce.EnemyCountDeltaMax != 0)
                {
                    // Bounds are put in order, and Rng.Next excludes its upper bound, hence hi +
                    // 1. Example: min 3, max -1 gives lo -1, hi 3, so a roll from -1 to 3
                    // inclusive.
                    int lo = Math.Min(ce.EnemyCountDeltaMin, ce.EnemyCountDeltaMax);
                    int hi = Math.Max(ce.EnemyCountDeltaMin, ce.EnemyCountDeltaMax);
                    totalDelta += Rng.Next(lo, hi + 1);
                }
                if (!string.IsNullOrEmpty(ce.ForceSpecificEnemyExactName))
                    exactNames.Add(ce.ForceSpecificEnemyExactName);
                if (ce.BanEnemyNamesContaining != null && ce.BanEnemyNamesContaining.Count > 0)
                    banNames.AddRange(ce.BanEnemyNamesContaining);
                // Multipliers compound: events with 1.5 and 2 give 3.
                totalMult *= ce.EnemyCountMultiplier;
            }

            int added = 0;
            int removed = 0;

            if (forceAllTypes)
            {
                foreach (var setup in allKnownSetups)
                {
                    enemyList.Add(setup);
                    added++;
                }
            }

            foreach (var exactName in exactNames)
            {
                // The first case-insensitive name match wins; a name with no match is logged and
                // skipped.
                var hit = allKnownSetups.FirstOrDefault(s =>
                    string.Equals(s.name, exactName, StringComparison.OrdinalIgnoreCase));
                if (hit == null)
                {
                    Plugin.Log.LogWarning(
                        $"[BrutalREPO] ForceSpecificEnemyExactName=\"{exactName}\" не нашёл точного совпадения EnemySetup.");
                    continue;
                }
                enemyList.Add(hit);
                added++;
            }

            if (banNames.Count > 0)
            {
                Func<EnemySetup, bool> isBanned = s =>
                    s != null && banNames.Any(b => s.name.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0);
                removed += enemyList.RemoveAll(new Predicate<EnemySetup>(isBanned));

                // If banning emptied the list, one unbanned known setup is added so the level
                // keeps at least one enemy.
                if (enemyList.Count == 0 && allKnownSetups.Count > 0)
                {
                    var fallback = allKnownSetups.FirstOrDefault(s =>
                        !banNames.Any(b => s.name.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0));
                    if (fallback != null)
                    {
                        enemyList.Add(fallback);
                        added++;
                    }
                }
            }

            if (totalDelta < 0)
            {
                // At least one entry is always kept. Example: 3 entries and a delta of -5 remove
                // min(5, 2) = 2 entries at random.
                int toRemove = Math.Min(-totalDelta, Math.Max(0, enemyList.Count - 1));
                for (int i = 0; i < toRemove; i++)
                {
                    int idx = Rng.Next(enemyList.Count);
                    enemyList.RemoveAt(idx);
                    removed++;
                }
            }
            else if (totalDelta > 0)
            {
                // A positive delta duplicates randomly chosen existing entries, stopping early if
                // the list is empty.
                for (int i = 0; i < totalDelta; i++)
                {
                    if (enemyList.Count == 0) break;
                    var pick = enemyList[Rng.Next(enemyList.Count)];
                    enemyList.Add(pick);
                    added++;
                }
            }

            if (totalMult != 1f && enemyList.Count > 0)
            {
                // The multiplier can only grow the list. Example: 4 entries × 1.3 = 5.2 rounds to
                // 5, so one extra; × 0.5 keeps the target at 4.
                int targetCount = Math.Max(enemyList.Count, (int)Math.Round(enemyList.Count * totalMult));
                int extra = targetCount - enemyList.Count;
                for (int i = 0; i < extra; i++)
                {
                    var pick = enemyList[Rng.Next(enemyList.Count)];
                    enemyList.Add(pick);
                    added++;
                }
            }

            if (added != 0 || removed != 0)
            {
                // totalAmount is shifted by the net change and clamped at zero, so it stays in
                // step with the edited list.
                int currentTotal = trav.Field("totalAmount").GetValue<int>();
                int newTotal = currentTotal + added - removed;
                trav.Field("totalAmount").SetValue(Math.Max(0, newTotal));
            }
        }
    }
}
