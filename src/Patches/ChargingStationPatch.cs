/*
 * When a charging station starts and any active event sets FillChargingStation, writes its private
 * charge fields through reflection so it begins fully charged.
 */
using BrutalREPO.Core;
using HarmonyLib;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(ChargingStation))]
    internal static class ChargingStationPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void Start_Postfix(ChargingStation __instance)
        {
            bool wantFilled = false;
            foreach (var ce in EventState.Active)
            {
                if (ce.FillChargingStation) { wantFilled = true; break; }
            }
            if (!wantFilled) return;

            var t = Traverse.Create(__instance);
            t.Field("chargeTotal").SetValue(100);
            t.Field("chargeFloat").SetValue(1f);
            t.Field("chargeScale").SetValue(1f);
            // The current segment is set to the total segment count, which matches the full charge
            // values above.
            t.Field("chargeSegmentCurrent").SetValue(__instance.chargeSegments);
        }
    }
}
