/*
 * Rewrites the run currency that ExtractionPoint credits in StateComplete and StateTaxReturn. Each
 * prefix saves the current run currency into Harmony's __state, and the matching postfix subtracts
 * it from the new value to get only what that call added. It then cancels that gain, scales it by
 * the event multiplier, and adds a dollar bonus, as EventState dictates. Snapshots are taken only
 * on the host or in singleplayer while some event effect is active.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // ДЕНЬГИ ЗА ЭКСТРАКЦИЮ.
    //
    // Начисление живёт в ExtractionPoint (StateComplete / StateTaxReturn).
    // Префиксом снимаем текущую валюту рана, постфиксом читаем прирост
    // и переписываем итог.
    // =====================================================================
    [HarmonyPatch(typeof(ExtractionPoint))]
    internal static class ExtractionMoneyPatch
    {
        /// <summary>
        /// Sentinel from Snapshot meaning "do not adjust", so Adjust returns before reading
        /// currency.
        /// </summary>
        private const int NoSnapshot = int.MinValue;

        [HarmonyPatch("StateComplete")]
        [HarmonyPrefix]
        private static void Complete_Prefix(out int __state) => __state = Snapshot();

        [HarmonyPatch("StateComplete")]
        [HarmonyPostfix]
        private static void Complete_Postfix(int __state) => Adjust(__state);

        [HarmonyPatch("StateTaxReturn")]
        [HarmonyPrefix]
        private static void TaxReturn_Prefix(out int __state) => __state = Snapshot();

        [HarmonyPatch("StateTaxReturn")]
        [HarmonyPostfix]
        private static void TaxReturn_Postfix(int __state) => Adjust(__state);

        private static int Snapshot()
        {
            if (!EventState.HasAnyEffect || !SemiFunc.IsMasterClientOrSingleplayer()) return NoSnapshot;
            return SemiFunc.StatGetRunCurrency();
        }

        private static void Adjust(int before)
        {
            if (before == NoSnapshot) return;

            int gained = SemiFunc.StatGetRunCurrency() - before;
            // If the call added nothing, the currency and the dollar bonus are both left
            // untouched.
            if (gained <= 0) return;

            // Отменяем именно начисление за эту экстракцию.
            if (EventState.NoExtractionMoney)
            {
                SemiFunc.StatSetRunCurrency(before);
                Plugin.Log.LogInfo($"[BrutalREPO] The collector: отменено начисление {gained}k за экстракцию.");
                return;
            }

            float mult = EventState.ExtractionMoneyMultiplier;
            if (mult != 1f)
            {
                // Множитель берём от прироста, а не от полной выручки за ран.
                int adjusted = Mathf.Max(0, Mathf.RoundToInt(gained * mult));
                SemiFunc.StatSetRunCurrency(before + adjusted);
            }

            // Бонус в долларах поверх начисления.
            float bonus = EventState.ExtractionBonusDollars;
            // Reached whether or not the multiplier was applied, but not after the cancel branch
            // returns.
            if (bonus > 0f) EventApplier.AddDollarsToRunCurrency(bonus);
        }
    }
}
