/*
 * Scales damage dealt to enemies: before EnemyHealth.Hurt runs, its damage argument is multiplied
 * by the product of the active events' multipliers.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // ИСХОДЯЩИЙ УРОН ИГРОКОВ.
    // Масштабируем урон, входящий во врага через EnemyHealth.Hurt(_damage).
    // =====================================================================
    [HarmonyPatch(typeof(EnemyHealth))]
    internal static class OverPowerPatch
    {
        [HarmonyPatch(nameof(EnemyHealth.Hurt))]
        [HarmonyPrefix]
        private static void Hurt_Prefix(ref int _damage)
        {
            if (!EventState.HasAnyEffect) return;
            float mult = 1f;
            foreach (var e in EventState.Active) mult *= e.PlayerDamageDealtMultiplier;
            if (mult == 1f) return;

            // Rounded to the nearest int: 3 at 1.5 gives 4.5, which RoundToInt rounds to the even
            // 4.
            _damage = Mathf.RoundToInt(_damage * mult);
        }
    }
}
