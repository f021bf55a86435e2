/*
 * Negates the horizontal mouse delta returned by InputManager.GetMouseX while any active event has
 * InvertMouseX.
 */
using HarmonyLib;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Инверсия горизонтальной оси мыши.
    [HarmonyPatch(typeof(InputManager))]
    internal static class MouseInvertPatch
    {
        [HarmonyPatch(nameof(InputManager.GetMouseX))]
        [HarmonyPostfix]
        private static void GetMouseX_Postfix(ref float __result)
        {
            if (!EventState.HasAnyEffect) return;
            foreach (var e in EventState.Active)
            {
                // Returns at the first match, so two inverting events do not cancel each other
                // out.
                if (e.InvertMouseX) { __result = -__result; return; }
            }
        }
    }
}
