/*
 * Restyles level lamps after each LightManager update while any event wants red lights, cycling
 * party colours or a brightness change. Once the level is generated it rescans PropLight fixtures
 * every four seconds, painting them red, collecting their lights into a cache and changing each
 * fixture's intensity once per event roll; between scans only the cached party lights are
 * recoloured each frame. Red overrides party mode, and the per-roll state is reset when
 * EventState.RollId changes.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // LIGHTS: все лампы уровня красные ИЛИ переливаются; яркость по множителю.
    // =====================================================================
    [HarmonyPatch(typeof(LightManager))]
    internal static class LightsPatch
    {
        private static readonly Color RedTint = new Color(1f, 0.08f, 0.05f, 1f);

        /// <summary>
        /// Hue advance per second, so a full colour cycle takes about 8.3 seconds.
        /// </summary>
        private const float PartyHueSpeed = 0.12f;

        private static float _rescanTimer;
        private static int _lastRollId = -1;
        /// <summary>
        /// Instance IDs of fixtures already dimmed this roll; stops every rescan from multiplying
        /// the intensity again.
        /// </summary>
        private static readonly HashSet<int> Dimmed = new HashSet<int>();
        /// <summary>
        /// Lights recoloured every frame in party mode, refilled on each rescan.
        /// </summary>
        private static readonly List<Light> PartyCache = new List<Light>();

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix()
        {
            bool tint = false;
            bool party = false;
            float intensity = 1f;
            foreach (var e in EventState.Active)
            {
                tint |= e.TintLightsRed;
                party |= e.PartyLights;
                intensity *= e.LightIntensityMultiplier;
            }
            // Переливание и красный несовместимы: красный побеждает.
            if (tint) party = false;

            if (!tint && !party && intensity == 1f) return;
            // No fixture is touched until LevelGenerator reports the level as generated.
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;

            // Новый ролл — кэш забываем, чтобы гашение не накапливалось.
            if (_lastRollId != EventState.RollId)
            {
                _lastRollId = EventState.RollId;
                Dimmed.Clear();
                _rescanTimer = 0f; // следующий проход — сразу: лампы тоже новые
            }

            if (party)
            {
                // ПЕРЕЛИВАНИЕ — кадровая работа: только присвоения, никакого поиска.
                float baseHue = Time.time * PartyHueSpeed;
                // Walked backwards so RemoveAt does not shift entries still to be visited.
                for (int i = PartyCache.Count - 1; i >= 0; i--)
                {
                    var l = PartyCache[i];
                    if (l == null) { PartyCache.RemoveAt(i); continue; } // уничтоженные — выбрасываем
                    // Each cached lamp is offset by 0.137 of the hue circle from the one before
                    // it, so neighbours differ; Repeat wraps into 0..1, e.g. 0.95 + 0.137 gives
                    // 0.087.
                    float h = Mathf.Repeat(baseHue + i * 0.137f, 1f);
                    l.color = Color.HSVToRGB(h, 0.85f, 1f);
                }
            }

            _rescanTimer -= Time.deltaTime;
            if (_rescanTimer > 0f) return;
            // FindObjectsOfType searches the whole scene, so the scan runs at most once per 4
            // seconds.
            _rescanTimer = 4f;

            if (party) PartyCache.Clear();

            // Пересборка списка ламп.
            var fixtures = Object.FindObjectsOfType<PropLight>();
            foreach (var fixture in fixtures)
            {
                if (fixture == null) continue;
                var tr = Traverse.Create(fixture);
                // The Light comes from the fixture's private lightComponent field; fixtures
                // without one are skipped.
                var light = tr.Field("lightComponent").GetValue<Light>();
                if (light == null) continue;

                if (tint)
                {
                    // Red is reapplied on every scan, which also reaches fixtures that appeared
                    // since the previous scan.
                    light.color = RedTint;
                }
                if (party) PartyCache.Add(light);

                // HashSet.Add returns false for an ID already present, so a lamp at 2 with a 0.5
                // multiplier goes to 1 once and later scans leave it there.
                if (intensity != 1f && Dimmed.Add(fixture.GetInstanceID()))
                {
                    // Множим яркость лампы ОДИН раз за ролл.
                    fixture.SetIntensity(light.intensity * intensity);
                }
            }
        }
    }
}
