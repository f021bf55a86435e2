/*
 * Heals the local player a share of maximum health at a fixed interval while events with health
 * regen are active. Each PlayerController Update adds frame time to that controller's timer; when
 * the timer reaches the shortest active interval, the combined rate for that interval is turned
 * into hit points, added to the fraction left over from earlier ticks, and the whole part is
 * healed. The heal goes to the local avatar whichever controller's timer fired.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // ПЕРИОДИЧЕСКИЙ ХИЛ.
    // Каждый эвент складывается в общую ставку (% в секунду) со своим
    // интервалом; интервал итога — минимальный из активных.
    // =====================================================================
    [HarmonyPatch(typeof(PlayerController))]
    internal static class PeriodicHealPatch
    {
        private static readonly Dictionary<PlayerController, float> Timers
            = new Dictionary<PlayerController, float>();

        /// <summary>
        /// Static and shared by every controller, unlike the per-controller Timers.
        /// </summary>
        private static float _carryHp; // дробный остаток хила между тиками

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(PlayerController __instance)
        {
            // Интервал не меньше 0.1 с.
            float minInterval = float.MaxValue;
            float percentPerSecond = 0f;
            foreach (var e in EventState.Active)
            {
                if (e.HealthRegenPercentPerTick <= 0f) continue;

                float interval = Mathf.Max(0.1f, e.HealthRegenIntervalSeconds);
                // Rates add per second: 2% every 1 s plus 3% every 3 s gives 3% per second,
                // ticking every 1 s.
                percentPerSecond += e.HealthRegenPercentPerTick / interval;
                if (interval < minInterval) minInterval = interval;
            }
            if (percentPerSecond <= 0f)
            {
                Timers.Remove(__instance);
                _carryHp = 0f; // следующий эвент — новый интервал, хвост старого не доплачиваем
                return;
            }

            if (!Timers.TryGetValue(__instance, out float acc)) acc = 0f;
            acc += Time.deltaTime;
            if (acc < minInterval)
            {
                Timers[__instance] = acc;
                return;
            }
            // Reset to 0 rather than reduced by the interval, so frame time past the interval is
            // dropped.
            Timers[__instance] = 0f;

            var player = SemiFunc.PlayerAvatarLocal();
            if (player == null || player.playerHealth == null) return;

            int maxHealth = Traverse.Create(player.playerHealth).Field("maxHealth").GetValue<int>();
            // With maxHealth 100 and 0.5% per second at a 1 s interval, each tick adds 0.5, so 1
            // hp is healed every second tick.
            _carryHp += maxHealth * (percentPerSecond * minInterval / 100f);

            int whole = Mathf.FloorToInt(_carryHp);
            if (whole <= 0) return; // Heal(int) лечит только целые единицы
            _carryHp -= whole;

            player.playerHealth.Heal(whole, true);
        }
    }
}
