/*
 * Serves as the BepInEx entry point: Awake binds every setting into static ConfigEntry fields,
 * then creates the panel UI, then applies all Harmony patches in the assembly. The static fields
 * are null until Awake runs, so WeightFor and any patch that reads them depend on Awake having
 * finished its binding first. UI creation and patching each sit in their own try/catch, so a
 * failure in one is logged and the other still runs. Log is set before anything else so both catch
 * blocks can report errors.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BrutalREPO.Core;
using BrutalREPO.UI;
using HarmonyLib;
using UnityEngine;

namespace BrutalREPO
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The same string is the BepInEx plugin id and the Harmony instance id, and BepInEx names
        /// the plugin's config file after it, so changing it leaves previously saved settings
        /// behind.
        /// </summary>
        public const string PluginGuid = "selbelio.repo.chaosdirector";
        public const string PluginName = "BrutalREPO";
        public const string PluginVersion = "0.15.0";

        internal static ManualLogSource Log;
        /// <summary>
        /// A Harmony instance keyed by the plugin id; PatchAll in Awake applies its patches.
        /// </summary>
        private readonly Harmony _harmony = new Harmony(PluginGuid);

        /// <summary>
        /// Event-count settings: the defaults are 1 minimum, 4 base maximum, a 5 ceiling, and a
        /// 0.20 extra-event chance.
        /// </summary>
        public static ConfigEntry<int> MinActiveEvents;
        public static ConfigEntry<int> BaseMaxActiveEvents;
        public static ConfigEntry<int> AbsoluteMaxActiveEvents;
        public static ConfigEntry<float> ExtraEventChance;
        /// <summary>
        /// WeightFor has no case that returns this entry; its description treats it as a 0-100
        /// percent chance, unlike the other weights.
        /// </summary>
        public static ConfigEntry<float> WeightShopOnly;
        public static ConfigEntry<float> WeightVeryGood;
        public static ConfigEntry<float> WeightGood;
        public static ConfigEntry<float> WeightPleasant;
        public static ConfigEntry<float> WeightNeutral;
        public static ConfigEntry<float> WeightUnfortunate;
        public static ConfigEntry<float> WeightBad;
        public static ConfigEntry<float> WeightReallyBad;
        public static ConfigEntry<float> WeightTooMuchBad;

        /// <summary>
        /// Per-tier scaling rates for price, durability and fragility. Their defaults are positive
        /// for price and durability and negative for fragility, and grow from Bad to ReallyBad to
        /// TooMuchBad.
        /// </summary>
        public static ConfigEntry<float> BadPricePercent;
        public static ConfigEntry<float> BadDurabilityPercent;
        public static ConfigEntry<float> BadFragilityPercent;
        public static ConfigEntry<float> ReallyBadPricePercent;
        public static ConfigEntry<float> ReallyBadDurabilityPercent;
        public static ConfigEntry<float> ReallyBadFragilityPercent;
        public static ConfigEntry<float> TooMuchBadPricePercent;
        public static ConfigEntry<float> TooMuchBadDurabilityPercent;
        public static ConfigEntry<float> TooMuchBadFragilityPercent;

        public static ConfigEntry<float> TrickIntervalSeconds;

        public static ConfigEntry<KeyCode> PanelKey;

        public static ConfigEntry<bool> DebugModeEnabled;
        public static ConfigEntry<string> DebugForceEventId;

        /// <summary>
        /// Reads the entry's Value on each call, so it returns whatever the config currently holds.
        /// Calling it before Awake throws because the fields are still null.
        /// </summary>
        internal static float WeightFor(EventTier tier)
        {
            switch (tier)
            {
                case EventTier.VeryGood: return WeightVeryGood.Value;
                case EventTier.Good: return WeightGood.Value;
                case EventTier.Pleasant: return WeightPleasant.Value;
                case EventTier.Neutral: return WeightNeutral.Value;
                case EventTier.Unfortunate: return WeightUnfortunate.Value;
                case EventTier.Bad: return WeightBad.Value;
                case EventTier.ReallyBad: return WeightReallyBad.Value;
                case EventTier.TooMuchBad: return WeightTooMuchBad.Value;
                // Any tier without a case above gets weight 0f.
                default: return 0f;
            }
        }

        /// <summary>
        /// Unity calls this once when the plugin component is created; everything below depends on
        /// the bindings made here.
        /// </summary>
        private void Awake()
        {
            // Assigned first so the catch blocks further down can log through it.
            Log = Logger;

            // Config.Bind returns the entry for this section and key. The default given here
            // applies only when the key is not already in the config file; otherwise the saved
            // value is used.
            MinActiveEvents = Config.Bind(
                "Events", "MinActiveEvents", 1,
                "Минимальное число одновременно активных событий за уровень.");
            BaseMaxActiveEvents = Config.Bind(
                "Events", "BaseMaxActiveEvents", 4,
                "Базовый максимум одновременных событий (обычный случай).");
            AbsoluteMaxActiveEvents = Config.Bind(
                "Events", "AbsoluteMaxActiveEvents", 5,
                "Абсолютный потолок — выше него количество событий никогда не поднимется.");
            ExtraEventChance = Config.Bind(
                "Events", "ExtraEventChance", 0.20f,
                "Шанс (0-1) добавить ещё одно событие сверх базового максимума, вплоть до AbsoluteMaxActiveEvents.");

            // The default of 20 is on a 0-100 percent scale, not a relative weight.
            WeightShopOnly = Config.Bind(
                "Weights", "ShopOnly", 20f,
                "Тир ShopOnly роллится ТОЛЬКО на уровне-магазине. " +
                "Значение — шанс В ПРОЦЕНТАХ (0-100), что при заходе в магазин выпадет одно событие этого тира " +
                "(иначе магазин без событий).");
            // The eight tier defaults from here to TooMuchBad add up to 112 (3+11+22+9+35+29+2+1),
            // so they do not form percentages totalling 100.
            WeightVeryGood = Config.Bind(
                "Weights", "VeryGood", 3f,
                "Шанс события уровня VeryGood.");
            WeightGood = Config.Bind(
                "Weights", "Good", 11f,
                "Шанс события уровня Good.");
            WeightPleasant = Config.Bind(
                "Weights", "Pleasant", 22f,
                "Шанс события уровня Pleasant (Peasant).");
            WeightNeutral = Config.Bind(
                "Weights", "Neutral", 9f,
                "Шанс события уровня Neutral.");
            WeightUnfortunate = Config.Bind(
                "Weights", "Unfortunate", 35f,
                "Шанс события уровня Unfortunate (пока в тире нет событий — вес игнорируется).");
            WeightBad = Config.Bind(
                "Weights", "Bad", 29f,
                "Шанс события уровня Bad.");
            WeightReallyBad = Config.Bind(
                "Weights", "ReallyBad", 2f,
                "Шанс события уровня ReallyBad.");
            WeightTooMuchBad = Config.Bind(
                "Weights", "TooMuchBad", 1f,
                "Шанс события уровня TooMuchBad.");

            // Each of the three groups below binds its own config section, so the three tiers keep
            // separate PricePercent, DurabilityDisplayPercent and FragilityPercent keys.
            BadPricePercent = Config.Bind(
                "TierScaling.Bad", "PricePercent", +0.10f,
                "Цена valuables, % за каждую активную единицу Bad.");
            BadDurabilityPercent = Config.Bind(
                "TierScaling.Bad", "DurabilityDisplayPercent", +0.20f,
                "Отображаемая прочность, % за каждую активную единицу Bad.");
            BadFragilityPercent = Config.Bind(
                "TierScaling.Bad", "FragilityPercent", -0.15f,
                "Реальная хрупкость (fragilityMultiplier), % за каждую активную единицу Bad.");

            ReallyBadPricePercent = Config.Bind(
                "TierScaling.ReallyBad", "PricePercent", +0.80f,
                "Цена valuables, % за каждую активную единицу ReallyBad.");
            ReallyBadDurabilityPercent = Config.Bind(
                "TierScaling.ReallyBad", "DurabilityDisplayPercent", +0.35f,
                "Отображаемая прочность, % за каждую активную единицу ReallyBad.");
            ReallyBadFragilityPercent = Config.Bind(
                "TierScaling.ReallyBad", "FragilityPercent", -1.5f,
                "Реальная хрупкость, % за каждую активную единицу ReallyBad.");

            TooMuchBadPricePercent = Config.Bind(
                "TierScaling.TooMuchBad", "PricePercent", +2.05f,
                "Цена valuables, % за каждую активную единицу TooMuchBad.");
            TooMuchBadDurabilityPercent = Config.Bind(
                "TierScaling.TooMuchBad", "DurabilityDisplayPercent", +1.05f,
                "Отображаемая прочность, % за каждую активную единицу TooMuchBad.");
            TooMuchBadFragilityPercent = Config.Bind(
                "TierScaling.TooMuchBad", "FragilityPercent", -2.0f,
                "Реальная хрупкость, % за каждую активную единицу TooMuchBad.");

            TrickIntervalSeconds = Config.Bind(
                "TrickOrTreat", "IntervalSeconds", 180f,
                "Как часто (секунды) во время события Trick or Treat! срабатывает случайный мини-эффект.");

            // Binding a KeyCode stores the key by its enum name; the default is K.
            PanelKey = Config.Bind(
                "UI", "PanelKey", KeyCode.K,
                "Клавиша, при удержании которой показывается панель активных событий.");

            DebugModeEnabled = Config.Bind(
                "Debug", "DebugModeEnabled", false,
                "Если true — на СЛЕДУЮЩЕМ заходе в уровень принудительно сработает только событие из DebugForceEventId " +
                "(вместо обычного ролла), после чего этот флаг сам сбросится обратно в false. " +
                "Полный список Id — в README.md.");
            // Defaults to an empty string; its description says it takes effect only together with
            // DebugModeEnabled.
            DebugForceEventId = Config.Bind(
                "Debug", "DebugForceEventId", "",
                "Id события для принудительного вызова (например: here_live_bussisman). " +
                "Работает только вместе с DebugModeEnabled=true. Полный список Id — в README.md.");

            // The UI is created before patching, and an exception here is logged without stopping
            // the plugin from loading.
            try
            {
                ChaosPanelUI.EnsureCreated();
            }
            catch (System.Exception e)
            {
                Log.LogError($"Не удалось создать UI: {e}");
            }

            try
            {
                // With no arguments, PatchAll scans this assembly for classes marked with
                // HarmonyPatch, such as DelayedSpawnPatch. An exception ends the call, so patches
                // not yet applied stay unapplied while those already applied remain.
                _harmony.PatchAll();
            }
            catch (System.Exception e)
            {
                Log.LogError($"PatchAll() упал с ошибкой — часть патчей могла не применится: {e}");
            }

            // This is logged even when either step above failed, since both exceptions are caught.
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
        }
    }
}
