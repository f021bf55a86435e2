using System;
using System.Collections.Generic;
using HarmonyLib;
using BrutalREPO.Core;
using BrutalREPO.Networking;
using BrutalREPO.UI;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // ВХОД НА УРОВЕНЬ: ролл эвентов + применение всего, что идемпотентно.
    //   - RunIsLevel() -> обычный уровень
    //   - RunIsShop()  -> магазин
    // =====================================================================
    [HarmonyPatch(typeof(LevelGenerator))]
    internal static class LevelStartPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPrefix]
        private static void Start_Prefix()
        {
            // ДО выхода по не-уровню: панель и сеть нужны в любом случае.
            ChaosPanelUI.EnsureCreated();
            ChaosNetworking.EnsureRegistered();
            // Runs on every LevelGenerator start, including menus, before the level-type check.
            TrickOrTreat.ResetRuntime();


            bool isShop = SemiFunc.RunIsShop();
            bool isLevel = SemiFunc.RunIsLevel();

            if (!isShop && !isLevel)
            {
                // MainMenu и прочее: не оставляем эвенты прошлого рана.
                EventState.SetActive(new List<ChaosEvent>(), null, 0);
                return;
            }

            // Мультиплеер: только хост ролит и публикует; гость применяет из
            // Photon room properties.
            if (SemiFunc.IsMultiplayer() && !SemiFunc.IsMasterClient())
            {
                // Guests return here and never roll. Their events come only from the room
                // properties.
                ChaosNetworking.TryReadFromRoomNow();
                return;
            }

            List<ChaosEvent> chosen = null;

            // === DEBUG MODE ===
            if (Plugin.DebugModeEnabled.Value)
            {
                // Null from the debug path falls through to the normal roll below.
                chosen = TryBuildDebugForcedList(isShop);
            }

            // === ОБЫЧНЫЙ АЛГОРИТМ ===
            if (chosen == null)
            {
                if (isShop) chosen = EventRoller.RollShop(Plugin.WeightShopOnly.Value);
                else chosen = EventRoller.RollMultiple(
                    Plugin.MinActiveEvents.Value,
                    Plugin.BaseMaxActiveEvents.Value,
                    Plugin.AbsoluteMaxActiveEvents.Value,
                    Plugin.ExtraEventChance.Value,
                    Plugin.WeightFor);
            }

            string stealVictimSteamId = PickStealVictimIfNeeded(chosen);
            // The seed is published with the events, so all clients receive the same value.
            int nameSeed = new Random().Next();

            EventState.SetActive(chosen, stealVictimSteamId, nameSeed);

            // Must follow SetActive so the appliers read the new event list. Publishing comes
            // last, after the host has applied.
            EventApplier.ApplyHostOnlyEffects();
            EventApplier.TryApplyLocalPlayerEffects();

            ChaosNetworking.PublishToRoom(chosen, stealVictimSteamId, nameSeed);
        }

        /// <summary>
        /// Собрать список эвентов для Debug Mode. Возвращает null, если
        /// DebugForceEventId не задан и нужен обычный ролл.
        /// Если ID эвента не существует — пишем Warning + возвращаем null
        /// (деградируем в обычный ролл), чтобы игрок не ушёл без эвентов.
        /// </summary>
        private static List<ChaosEvent> TryBuildDebugForcedList(bool isShop)
        {
            string id = Plugin.DebugForceEventId.Value;
            if (string.IsNullOrEmpty(id))
            {
                // An empty ID also switches debug mode off, so later levels roll normally.
                Plugin.DebugModeEnabled.Value = false;
                return null;
            }

            if (!EventTable.TryGetById(id, out var ev))
            {
                Plugin.Log.LogWarning("[BrutalREPO] DebugForceEventId=\"" + id + "\" не найден — обычный ролл.");
                Plugin.DebugModeEnabled.Value = false;
                return null;
            }

            // Shop-only эвент в обычном уровне (или наоборот) пропускаем — вернёмся
            // в обычный ролл, но не задевая ConfigEntry.
            bool evIsShop = ev.Tier == EventTier.ShopOnly;
            // Returns null without touching DebugModeEnabled, so the forced event waits for a
            // level of the matching type.
            if (evIsShop != isShop) return null;

            // Debug одноразовый: после срабатывания выключаем.
            Plugin.DebugModeEnabled.Value = false;
            return new List<ChaosEvent> { ev };
        }

        private static string PickStealVictimIfNeeded(List<ChaosEvent> chosen)
        {
            bool needsVictim = false;
            foreach (var e in chosen)
            {
                // Any chosen event with nonzero StealUpgradeLevels needs a victim; one victim is
                // shared by all of them.
                if (e.StealUpgradeLevels != 0) { needsVictim = true; break; }
            }
            if (!needsVictim) return null;

            var all = new List<PlayerAvatar>(SemiFunc.PlayerGetAll());
            // With no players, the victim stays null even though a steal event is active.
            if (all.Count == 0) return null;

            var rnd = new System.Random();
            // The pick is uniform over all players; dead ones are not filtered out.
            var victim = all[rnd.Next(all.Count)];
            return Traverse.Create(victim).Field("steamID").GetValue<string>();
        }
    }

}
