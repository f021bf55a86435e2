using BrutalREPO.Core;
using HarmonyLib;
using System;
using UnityEngine;

namespace BrutalREPO.Patches
{
    // Эффекты, которые тикают по времени: лимит времени уровня, "Trick or treat", замедление с ценностью в руках
    internal static class TimedEffects
    {
        private static int _timerRollId = -1;
        private static bool _fired;
        // Накоплено с начала уровня; сбрасывается при новом ролле или когда лимита нет
        public static float ElapsedSeconds { get; private set; }
        public static float RemainingSeconds()
        {
            float limit = EventState.TimeLimitSeconds;
            if (limit <= 0f) return -1f;
            return Mathf.Max(0f, limit - ElapsedSeconds);
        }
        internal static void TickTimeLimit()
        {
            float limit = EventState.TimeLimitSeconds;
            if (limit <= 0f) { _timerRollId = -1; ElapsedSeconds = 0f; _fired = false; return; }
            // вне уровня (лобби, меню) таймер не идёт
            if (!SemiFunc.RunIsLevel() || LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;
            // новый ролл — новый отсчёт
            if (_timerRollId != EventState.RollId) { _timerRollId = EventState.RollId; ElapsedSeconds = 0f; _fired = false; }
            ElapsedSeconds += Time.deltaTime;
            if (_fired || ElapsedSeconds < limit) return;
            // конец рана запускает только хост (или одиночная игра)
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            RoundDirector rd = RoundDirector.instance;
            if (rd != null && Traverse.Create(rd).Field("allExtractionPointsCompleted").GetValue<bool>())
            {
                _fired = true; // extraction done can't be failed, no point in firing again
                return;
            }
            RunManager rm = RunManager.instance;
            if (rm == null || Traverse.Create(rm).Field("restarting").GetValue<bool>()) return;
            _fired = true;
            Plugin.Log.LogInfo("[BrutalREPO] Ur time is gone: время вышло — конец рана.");
            try
            {
                SemiFunc.UIFocusText("Ur time is gone", Color.red, Color.red, 4f);
            }
            catch (Exception) { /* UI currently unavailable (lobby/headless) */ }
            rm.ChangeLevel(false, true, RunManager.ChangeLevelType.Normal);
        }
    }

    [HarmonyPatch(typeof(RoundDirector))]
    internal static class TimedEffectsRoundPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix()
        {
            TrickOrTreat.HostTick();
            TimedEffects.TickTimeLimit();
        }
    }

    // Замедление, пока локальный игрок несёт ценность: OverrideSpeed на короткое время каждый кадр
    [HarmonyPatch(typeof(PlayerController))]
    internal static class TimedEffectsPlayerPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix(PlayerController __instance)
        {
            TrickOrTreat.TickTimedReverts();
            float mult = EventState.CarryingValuableSpeedMultiplier;
            if (mult >= 1f) return; // no effect active: nothing to do
            PhysGrabber grabber = PhysGrabber.instance;
            if (grabber == null || !grabber.grabbed) return;
            PhysGrabObject physObj = Traverse.Create(grabber).Field("grabbedPhysGrabObject").GetValue<PhysGrabObject>();
            if (physObj == null || physObj.GetComponent<ValuableObject>() == null) return;
            __instance.OverrideSpeed(mult, 0.1f);
        }
    }

    // Множитель хрупкости ценностей применяется один раз при старте детектора ударов
    [HarmonyPatch(typeof(PhysGrabObjectImpactDetector))]
    internal static class ValuableDurabilityPatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void Start_Postfix(PhysGrabObjectImpactDetector __instance)
        {
            if (!EventState.HasAnyEffect || !__instance.isValuable) return;
            float mult = EventState.ValuableFragilityMultiplierAggregate;
            if (mult == 1f) return;
            __instance.fragilityMultiplier *= mult;
        }
    }

    // Множитель цены ценностей применяется только при первой установке стоимости
    [HarmonyPatch(typeof(ValuableObject))]
    internal static class ValuableValuePatch
    {
        private static readonly System.Random Rng = new System.Random();
        [HarmonyPatch("DollarValueSetLogic")]
        [HarmonyPrefix]
        private static void Prefix(ValuableObject __instance, out bool __state)
        {
            // была ли стоимость уже выставлена до вызова
            __state = Traverse.Create(__instance).Field("dollarValueSet").GetValue<bool>();
        }
        [HarmonyPatch("DollarValueSetLogic")]
        [HarmonyPostfix]
        private static void Postfix(ValuableObject __instance, bool __state)
        {
            if (!EventState.HasAnyEffect) return;
            if (__state) return;
            float mult = EventState.ValuablePriceMultiplier;
            // EnemyOrbChance: с этим шансом ценность из врага получает дополнительный множитель EnemyOrbValueMultiplier
            float orbChance = 0f;
            float orbValueMult = 1f;
            foreach (ChaosEvent ev in EventState.Active)
            {
                if (ev.EnemyOrbChance <= 0f) continue;
                orbChance = Math.Max(orbChance, ev.EnemyOrbChance);
                orbValueMult *= ev.EnemyOrbValueMultiplier;
            }
            if (orbChance > 0f && Rng.NextDouble() < orbChance &&
                (__instance.GetComponentInParent<EnemyValuable>() != null ||
                 __instance.GetComponentInChildren<EnemyValuable>() != null))
            {
                mult *= orbValueMult;
            }
            if (mult == 1f) return;
            Traverse t = Traverse.Create(__instance);
            float current = t.Field("dollarValueCurrent").GetValue<float>();
            float original = t.Field("dollarValueOriginal").GetValue<float>();
            t.Field("dollarValueCurrent").SetValue(current * mult);
            t.Field("dollarValueOriginal").SetValue(original * mult);
        }
    }
}
