/*
 * Darkens the current level once per event roll when any active event asks for a full blackout.
 * After each LightManager Update it checks the active events, waits until the level has finished
 * generating, and records the roll id. It then stops the manager's coroutines, reruns its private
 * Setup through reflection and starts its TurnOffLights and TurnOffEmissions coroutines. Any
 * exception during that sequence is logged as an error.
 */
using System;
using BrutalREPO.Core;
using HarmonyLib;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(LightManager))]
    internal static class BlackoutPatch
    {
        /// <summary>
        /// Starts at -1, so any roll id other than -1 counts as not yet handled.
        /// </summary>
        private static int _lastTriggeredRollId = -1;

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(LightManager __instance)
        {
            if (_lastTriggeredRollId == EventState.RollId) return;

            bool wantBlackout = false;
            foreach (var ce in EventState.Active)
            {
                if (ce.TriggerFullBlackout) { wantBlackout = true; break; }
            }
            if (!wantBlackout) return;

            // The roll id is not recorded yet, so this check repeats every frame until the level
            // is ready.
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;

            // Recorded before the try block, so a failure still marks the roll handled and the
            // sequence is not retried every frame.
            _lastTriggeredRollId = EventState.RollId;
            try
            {
                // Stops any running light coroutines so they cannot work against the switch-off
                // routines started below.
                __instance.StopAllCoroutines();

                var trav = Traverse.Create(__instance);
                // Rerunning Setup refills propLights from the current level before the lights are
                // turned off.
                trav.Method("Setup").GetValue();

                var propLightsAfter = trav.Field("propLights").GetValue<System.Collections.Generic.List<PropLight>>();
                // A count of -1 in the log means the propLights field came back null.
                int propLightCount = propLightsAfter?.Count ?? -1;
                Plugin.Log.LogInfo(
                    $"[BrutalREPO] We die in the dark: запускаю TurnOffLights/TurnOffEmissions, propLights.Count={propLightCount} (после повторного Setup()).");

                __instance.StartCoroutine((System.Collections.IEnumerator)trav.Method("TurnOffLights").GetValue());
                __instance.StartCoroutine((System.Collections.IEnumerator)trav.Method("TurnOffEmissions").GetValue());
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"[BrutalREPO] We die in the dark: ошибка при запуске TurnOffLights/TurnOffEmissions: {e}");
            }
        }
    }
}
