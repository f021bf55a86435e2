/*
 * Before a round starts, multiplies the value argument of RoundDirector.StartRoundLogic by the
 * product of all active events' haul goal multipliers.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Множитель цели сбора на уровне.
    [HarmonyPatch(typeof(RoundDirector))]
    internal static class HaulGoalPatch
    {
        [HarmonyPatch(nameof(RoundDirector.StartRoundLogic))]
        [HarmonyPrefix]
        private static void StartRoundLogic_Prefix(ref int value)
        {
            if (!EventState.HasAnyEffect) return;
            float mult = 1f;
            foreach (var e in EventState.Active) mult *= e.HaulGoalMultiplier;
            if (mult == 1f) return;

            // Assigned through ref in a prefix, so the original method receives the scaled number;
            // 10000 at 1.5 becomes 15000.
            value = Mathf.RoundToInt(value * mult);
        }
    }
}
