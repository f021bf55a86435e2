/*
 * Scales enemy stats once per component as it wakes: contact damage of hurt colliders, enemy
 * health and the valuable drop on death, and nav-agent speed. Each patch multiplies together the
 * multipliers of all active events, so events at 1.5 and 2 give 3, and writes nothing when the
 * product is exactly 1. Because the work happens in Awake, only objects that wake while events are
 * active are changed; already-running enemies keep their values.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // HurtCollider.playerDamage — сколько отбирается у игрока при соприкосновении.
    // Масштабируем значение с префаба при Awake.
    // =====================================================================
    [HarmonyPatch(typeof(HurtCollider))]
    internal static class EnemyDamagePatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        private static void Awake_Postfix(HurtCollider __instance)
        {
            if (!EventState.HasAnyEffect) return;

            float damage = 1f;
            foreach (var e in EventState.Active) damage *= e.EnemyDamageMultiplier;
            if (damage == 1f) return;

            // Rounded to the nearest int, e.g. a collider dealing 10 under a 1.3 multiplier deals
            // 13.
            __instance.playerDamage = Mathf.RoundToInt(__instance.playerDamage * damage);
        }
    }

    // =====================================================================
    // ХП врага и выпадение ценности после его смерти.
    // =====================================================================
    [HarmonyPatch(typeof(EnemyHealth))]
    internal static class EnemyHealthPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPrefix]
        private static void Awake_Prefix(EnemyHealth __instance)
        {
            // As a prefix this runs before EnemyHealth's own Awake, so that method already sees
            // the scaled health.
            if (!EventState.HasAnyEffect) return;

            float hp = 1f;
            bool noOrbs = false;
            foreach (var e in EventState.Active)
            {
                hp *= e.EnemyHealthMultiplier;
                noOrbs |= e.NoEnemyOrbs;
            }

            // Orb suppression is set before the early return below, so it applies even when the
            // health product is 1.
            if (noOrbs) __instance.spawnValuable = false;
            if (hp == 1f) return;

            __instance.health = Mathf.RoundToInt(__instance.health * hp);
        }
    }

    [HarmonyPatch(typeof(EnemyNavMeshAgent))]
    internal static class EnemySpeedPatch
    {
        [HarmonyPatch("Awake")]
        [HarmonyPrefix]
        private static void Awake_Prefix(EnemyNavMeshAgent __instance)
        {
            if (!EventState.HasAnyEffect) return;

            float speed = 1f;
            foreach (var e in EventState.Active) speed *= e.EnemySpeedMultiplier;
            if (speed == 1f) return;

            // The NavMeshAgent is looked up on the same GameObject; without one nothing is scaled.
            var agent = __instance.GetComponent<NavMeshAgent>();
            if (agent == null) return;

            agent.speed *= speed;
            // Acceleration gets the same factor as speed, so at 2x the agent also reaches its
            // doubled top speed twice as fast.
            agent.acceleration *= speed;
        }
    }
}
