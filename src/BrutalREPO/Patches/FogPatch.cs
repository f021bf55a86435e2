/*
 * After every environment update, if any active event triggers fog, writes the fog colour and end
 * distance of the event with the shortest end distance, plus a start distance of 1, over the
 * director's fog fields.
 */
using HarmonyLib;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Туман: из активных эвентов берём самый плотный (наименьшую дальность).
    [HarmonyPatch(typeof(EnvironmentDirector))]
    internal static class FogPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(EnvironmentDirector __instance)
        {
            bool fog = false;
            // Starting at MaxValue lets the first fog event's finite distance replace it.
            float endDistance = float.MaxValue;
            UnityEngine.Color color = UnityEngine.Color.black;
            foreach (var e in EventState.Active)
            {
                if (!e.TriggerFog) continue;
                fog = true;
                // Strict less-than keeps the earlier event on ties; events at 30 and 15 give 15
                // with the second event's colour.
                if (e.FogEndDistance < endDistance)
                {
                    endDistance = e.FogEndDistance;
                    color = e.FogColor;
                }
            }
            if (!fog) return;

            var tr = Traverse.Create(__instance);
            tr.Field("FogColor").SetValue(color);
            // The start distance is 1 for every event; only the end distance and colour come from
            // the event.
            tr.Field("FogStartDistance").SetValue(1f);
            tr.Field("FogEndDistance").SetValue(endDistance);
            tr.Field("FogTransitionLerp").SetValue(1f); // применяется сразу, без лерпа
        }
    }
}
