using System.Collections.Generic;
using HarmonyLib;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // Множитель скорости ходьбы и спринта игрока.
    [HarmonyPatch(typeof(PlayerController))]
    internal static class HastePatch
    {
        // Не более одного ПРИМЕНЕНИЯ на контроллер на ролл.
        private static readonly Dictionary<PlayerController, Applied> LastApplied
            = new Dictionary<PlayerController, Applied>();

        private struct Applied
        {
            public int RollId;
            public float Multiplier;
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(PlayerController __instance)
        {
            float total = 1f;
            foreach (var e in EventState.Active) total *= e.PlayerSpeedMultiplier;

            float prev = 1f;
            if (LastApplied.TryGetValue(__instance, out var applied))
            {
                if (applied.RollId == EventState.RollId) return;
                prev = applied.Multiplier;
            }
            else if (total == 1f) return; // ни записи, ни нужды — контроллер эвентом не тронут

            LastApplied[__instance] = new Applied { RollId = EventState.RollId, Multiplier = total };

            // Делим текущее на прошлое, а не пересчитываем с нуля:
            // vanilla не перезаписывается, множители других модов переживают.
            float fix = total / prev;
            if (fix == 1f) return;

            Traverse tr = Traverse.Create(__instance);

            float move = tr.Field("playerOriginalMoveSpeed").GetValue<float>();
            tr.Field("playerOriginalMoveSpeed").SetValue(move * fix);
            __instance.MoveSpeed *= fix;

            float sprint = tr.Field("playerOriginalSprintSpeed").GetValue<float>();
            tr.Field("playerOriginalSprintSpeed").SetValue(sprint * fix);
            __instance.SprintSpeed *= fix;
        }
    }
}
