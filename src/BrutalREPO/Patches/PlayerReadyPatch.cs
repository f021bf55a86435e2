using HarmonyLib;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    [HarmonyPatch(typeof(PlayerAvatar))]
    internal static class PlayerReadyPatch
    {
        // Когда игрок добавлен в статистику — применяем к локальному игроку эффекты эвентов.
        [HarmonyPatch(nameof(PlayerAvatar.AddToStatsManagerRPC))]
        [HarmonyPostfix]
        private static void AddToStatsManagerRPC_Postfix(PlayerAvatar __instance)
        {
            EventApplier.TryApplyLocalPlayerEffects();
        }
    }
}
