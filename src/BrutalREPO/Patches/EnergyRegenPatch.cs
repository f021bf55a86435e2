/*
 * Brackets PlayerController.Update: the prefix hands the energy value before the frame to the
 * postfix through Harmony's __state, and the postfix measures this frame's gain and adds extra so
 * regeneration runs at the product of the active events' multipliers. Frames where energy fell or
 * stayed the same are left alone.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Множитель восстановления энергии: масштабируем прирост за кадр.
    [HarmonyPatch(typeof(PlayerController))]
    internal static class EnergyRegenPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        private static void Update_Prefix(PlayerController __instance, out float __state)
        {
            __state = __instance.EnergyCurrent;
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(PlayerController __instance, float __state)
        {
            if (!EventState.HasAnyEffect) return;

            float mult = 1f;
            foreach (var e in EventState.Active) mult *= e.EnergyRegenMultiplier;
            if (mult == 1f) return;

            float regen = __instance.EnergyCurrent - __state;
            if (regen <= 0f) return;

            // A frame gain of 0.5 with a multiplier of 3 adds 1.0 more, 1.5 in total; a multiplier
            // of 0.5 adds -0.25, halving the gain.
            float delta = regen * (mult - 1f);
            // The result is capped at EnergyStart, used here as the maximum.
            __instance.EnergyCurrent = Mathf.Min(__instance.EnergyCurrent + delta, __instance.EnergyStart);
        }
    }
}
