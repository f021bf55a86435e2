/*
 * Runs EventApplier.TryApplyDelayedSpawns right after each call to PlayerController.Update,
 * through a Harmony postfix with no parameters.
 */
using BrutalREPO.Core;
using HarmonyLib;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(PlayerController))]
    internal static class DelayedSpawnPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix()
        {
            EventApplier.TryApplyDelayedSpawns();
        }
    }
}
