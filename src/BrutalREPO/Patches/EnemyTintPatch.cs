/*
 * When any active event has TintEnemiesDark, darkens an enemy as its health component wakes by
 * multiplying the colour of every material on every renderer beneath it by a dark grey.
 */
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    /// <summary>
    /// Затемняет врагов.
    /// Красим ВСЕ рендереры модели врага — у разных врагов набор разный.
    /// </summary>
    [HarmonyPatch(typeof(EnemyHealth))]
    internal static class EnemyTintPatch
    {
        private static readonly Color DarkTint = new Color(0.18f, 0.18f, 0.20f, 1f);

        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake_Postfix(EnemyHealth __instance)
        {
            bool tint = false;
            foreach (var e in EventState.Active)
                if (e.TintEnemiesDark) { tint = true; break; }
            if (!tint) return;

            // The true argument includes inactive children, so parts hidden at wake are tinted
            // too.
            var renderers = __instance.GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                // Renderer.materials returns per-renderer material instances, so only this enemy
                // changes, not the shared asset.
                foreach (var mat in r.materials)
                {
                    if (!mat.HasProperty("_Color")) continue;
                    // Component-wise multiply: white (1,1,1) becomes (0.18,0.18,0.20), and alpha
                    // is multiplied by 1 so it is kept.
                    mat.color = mat.color * DarkTint;
                }
            }
        }
    }
}
