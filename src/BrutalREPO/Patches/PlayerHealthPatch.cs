using HarmonyLib;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // Событийные механики на PlayerHealth: Dodge и Give me one chance.
    // Оба — про остаток HP/уворот, поэтому живут вместе.
    // =====================================================================
    [HarmonyPatch(typeof(PlayerHealth))]
    internal static class PlayerHealthEventsPatch
    {
        private static readonly System.Random Rng = new System.Random();

        // Игрок, на котором сейчас идёт Hurt, и запрос ревайва от ExtraLifePatch.
        private static PlayerHealth _hurting;
        /// <summary>
        /// _hurting is set only for the span of one Hurt call. ExtraLifePatch uses it to cancel
        /// only deaths caused inside Hurt.
        /// </summary>
        private static bool _reviveRequested;

        /// <summary>
        /// Идёт ли сейчас Hurt на этом игроке.
        /// </summary>
        internal static bool IsInsideHurtFor(PlayerHealth health)
        {
            return _hurting != null && _hurting == health;
        }

        /// <summary>Запросить автохил после Hurt (вызывает ExtraLifePatch).</summary>
        internal static void RequestRevive()
        {
            _reviveRequested = true;
        }

        [HarmonyPatch(nameof(PlayerHealth.Hurt))]
        [HarmonyPrefix]
        private static bool Hurt_Prefix(PlayerHealth __instance, int damage, int enemyIndex)
        {
            _hurting = __instance;
            // Cleared on every Hurt so a request left from an earlier call cannot revive.
            _reviveRequested = false;

            // Non-positive damage or a negative enemyIndex skips the dodge roll, but _hurting
            // stays set so the extra life can still apply.
            if (damage <= 0 || enemyIndex < 0 || !EventState.HasAnyEffect) return true;

            float dodge = 0f;
            // Dodge chances from events add up; 100 or more dodges every enemy hit.
            foreach (var e in EventState.Active) dodge += e.DodgeChancePercent;

            // dodge: шанс полностью избежать урона
            if (dodge > 0f && Rng.NextDouble() * 100.0 < dodge)
            {
                // The skipped Hurt cannot kill, so this is cleared and the postfix finds no match.
                _hurting = null;
                Announce("Dodge!", new Color(0.4f, 0.9f, 1f));
                return false;
            }

            return true;
        }

        [HarmonyPatch(nameof(PlayerHealth.Hurt))]
        [HarmonyPostfix]
        private static void Hurt_Postfix(PlayerHealth __instance)
        {
            // Requires the same instance, so a request raised for another player never heals this
            // one.
            bool revive = _reviveRequested && _hurting == __instance;
            _hurting = null;
            _reviveRequested = false;
            if (!revive) return;

            var instTr = Traverse.Create(__instance);
            int max = instTr.Field("maxHealth").GetValue<int>();
            // Example: max 100 heals 50. Max 1 rounds 0.5 to 0, which is clamped up to 1.
            __instance.Heal(Mathf.Max(1, Mathf.RoundToInt(max * 0.5f)), true); // половина макс. здоровья

            // Short breather — чтобы второй удар не добил сразу.
            try { instTr.Field("invincibleTimer").SetValue(2f); }
            catch (System.Exception ex)
            {
                // A failure here is only logged; the heal has already happened.
                Plugin.Log.LogWarning($"[BrutalREPO] Give me one chance: не удалось выставить invincibleTimer: {ex.Message}");
            }

            Announce("Second chance!", new Color(0.3f, 1f, 0.4f));
        }

        // Видимая надпись через SemiFunc.UIFocusText.
        private static void Announce(string text, Color color)
        {
            // Exceptions are swallowed so a UI failure cannot break the Hurt flow.
            try { SemiFunc.UIFocusText(text, color, color, 1.5f); }
            catch (System.Exception) { }
        }
    }
}
