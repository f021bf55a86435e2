/*
 * Runs after every EnvironmentDirector Update and, when any active event has DarknessBoost set,
 * writes a fixed near-black colour over the ambient value the director has just computed, so the
 * event's darkness is reapplied every frame it stays active.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Тьма через EnvironmentDirector.AmbientColor
    [HarmonyPatch(typeof(EnvironmentDirector))]
    internal static class DarknessPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(EnvironmentDirector __instance)
        {
            bool darkness = false;
            // One matching event is enough, so the loop stops at the first.
            foreach (var e in EventState.Active)
            {
                if (e.DarknessBoost) { darkness = true; break; }
            }
            if (!darkness) return;

            Traverse tr = Traverse.Create(__instance);
            tr.Field("AmbientColor").SetValue(new Color(0.02f, 0.02f, 0.03f));
            tr.Field("AmbientTransitionLerp").SetValue(1f);   // применить сразу, без лерпа от прежнего значения
        }
    }
}
