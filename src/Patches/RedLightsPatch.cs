using BrutalREPO.Core;
using HarmonyLib;
using UnityEngine;

namespace BrutalREPO.Patches
{
    // Событие с TintLightsRed: красит Light-компонент каждого PropLight в красный.
    // Сканирование идёт из LightManager.Update с троттлом в 4 с. При смене EventState.RollId
    // сканирование повторяется сразу. PropLight-ы появляются только после генерации уровня.
    [HarmonyPatch(typeof(LightManager))]
    internal static class RedLightsPatch
    {
        private static readonly Color RedTint = new Color(1.0f, 0.08f, 0.05f);
        private static float _rescanTimer = 0f;
        private static int _lastRollId = -1;

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix()
        {
            bool needs = false;
            foreach (var ev in EventState.Active)
            {
                if (ev.TintLightsRed) { needs = true; break; }
            }
            if (!needs) return;

            // PropLight-ы расставляет LevelGenerator, поэтому ждём окончания генерации
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;

            _rescanTimer -= Time.deltaTime;
            if (_rescanTimer > 0f && _lastRollId == EventState.RollId) return;
            _rescanTimer = 4f;
            _lastRollId = EventState.RollId;

            PropLight[] lights = Object.FindObjectsOfType<PropLight>();
            for (int i = 0; i < lights.Length; i++)
            {
                PropLight p = lights[i];
                if (p == null) continue;
                Light lc = Traverse.Create(p).Field("lightComponent").GetValue<Light>();
                if (lc != null) lc.color = RedTint;
            }
        }
    }
}
