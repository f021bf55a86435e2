/*
 * Logs lighting diagnostics while a blackout or darkness-boost event is active, each time the
 * player's crouch state flips. Two static fields keep the previous crouch state, and the first
 * frame of an active effect only records a baseline without logging. Each entry holds ambient
 * light, fog settings, the flashlight spotlight and the brightest enabled lights within 40 metres.
 * Errors while building the entry are logged as warnings, not thrown.
 */
using System;
using System.Linq;
using System.Text;
using BrutalREPO.Core;
using HarmonyLib;
using UnityEngine;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(PlayerController))]
    internal static class DarknessDiagnosticPatch
    {
        /// <summary>
        /// Crouch state seen on the previous logged frame; only meaningful while _hasLast is true.
        /// </summary>
        private static bool _lastCrouch;
        private static bool _hasLast;

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(PlayerController __instance)
        {
            bool wantBlackout = false;
            foreach (var ce in EventState.Active)
            {
                if (ce.TriggerFullBlackout || ce.DarknessBoost) { wantBlackout = true; break; }
            }
            // Clearing _hasLast means the next time an effect becomes active, its first frame is
            // treated as a new baseline again.
            if (!wantBlackout) { _hasLast = false; return; }

            bool crouching = __instance.Crouching;
            bool firstRun = !_hasLast;
            // Nothing is logged while the crouch state stays the same as last frame.
            if (_hasLast && crouching == _lastCrouch) return;

            _hasLast = true;
            _lastCrouch = crouching;
            // Example: the effect starts while the player is crouching, so that frame only stores
            // true; standing up on a later frame produces the first log entry.
            if (firstRun) return;

            try
            {
                var sb = new StringBuilder();
                sb.Append("[BrutalREPO][DARKDIAG] crouching=").Append(crouching);
                sb.Append(" ambient=").Append(RenderSettings.ambientLight);
                sb.Append(" fog=").Append(RenderSettings.fog)
                  .Append(" fogColor=").Append(RenderSettings.fogColor)
                  .Append(" fogStart=").Append(RenderSettings.fogStartDistance)
                  .Append(" fogEnd=").Append(RenderSettings.fogEndDistance);

                var flashlight = FlashlightController.Instance;
                // The flashlight section is left out when there is no controller instance or no
                // spotlight.
                if (flashlight != null && flashlight.spotlight != null)
                {
                    sb.Append(" flashlight.enabled=").Append(flashlight.spotlight.enabled)
                      .Append(" intensity=").Append(flashlight.spotlight.intensity)
                      .Append(" range=").Append(flashlight.spotlight.range);
                }

                var pos = __instance.transform.position;
                // Scans every Light in the scene, which only happens on a crouch toggle. It keeps
                // enabled, active lights brighter than 0.01 within 40 metres, sorted brightest
                // first.
                var nearLights = UnityEngine.Object.FindObjectsOfType<Light>()
                    .Where(l => l != null && l.enabled && l.gameObject.activeInHierarchy && l.intensity > 0.01f
                        && Vector3.Distance(l.transform.position, pos) < 40f)
                    .OrderByDescending(l => l.intensity)
                    .ToList();
                // The count covers every matching light, but only the six brightest are detailed
                // after it.
                sb.Append(" enabledLightsWithin40m=").Append(nearLights.Count);
                foreach (var l in nearLights.Take(6))
                {
                    sb.Append(" | ").Append(l.gameObject.name)
                      .Append(" type=").Append(l.type)
                      .Append(" int=").Append(l.intensity.ToString("0.00"))
                      .Append(" dist=").Append(Vector3.Distance(l.transform.position, pos).ToString("0.0"));
                }

                Plugin.Log.LogInfo(sb.ToString());
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("[BrutalREPO][DARKDIAG] ошибка: " + e.Message);
            }
        }
    }
}
