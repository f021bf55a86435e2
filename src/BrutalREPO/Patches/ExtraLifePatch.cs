using System.Collections.Generic;
using HarmonyLib;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    /// <summary>Give me one chance</summary>
    [HarmonyPatch(typeof(PlayerAvatar))]
    internal static class ExtraLifePatch
    {
        // Не более одной доп. жизни на игрока за этот эвент (RollId меняется при каждом ролле).
        private static readonly Dictionary<string, int> UsedRollIdPerPlayer = new Dictionary<string, int>();

        [HarmonyPatch(nameof(PlayerAvatar.PlayerDeath))]
        [HarmonyPrefix]
        private static bool PlayerDeath_Prefix(PlayerAvatar __instance)
        {
            // Только смерть, наступившая внутри Hurt этого же игрока.
            if (!PlayerHealthEventsPatch.IsInsideHurtFor(__instance.playerHealth)) return true;

            bool extraLife = false;
            foreach (var e in EventState.Active)
            {
                if (e.GrantExtraLife) { extraLife = true; break; }
            }
            if (!extraLife) return true;

            string steamId = Traverse.Create(__instance).Field("steamID").GetValue<string>();
            if (string.IsNullOrEmpty(steamId)) return true;
            // RollId changes on every roll, so a stored ID equal to the current one means this
            // player already used the extra life this roll; older entries are overwritten, not
            // cleared.
            if (UsedRollIdPerPlayer.TryGetValue(steamId, out int usedId) && usedId == EventState.RollId)
                return true;

            UsedRollIdPerPlayer[steamId] = EventState.RollId;
            // Смерть отменяем, хил выполнит постфикс Hurt.
            PlayerHealthEventsPatch.RequestRevive();
            // Returning false skips PlayerDeath. The heal runs in the Hurt postfix only if it is
            // still the same player's Hurt.
            return false;
        }
    }
}
