/*
 * Drops live grenades at random living players while any active event has a grenade chance. The
 * RoundDirector.Update postfix runs only on the host or in singleplayer, once the level is
 * generated. It sums the events' per-second chances and, once per second of accumulated frame
 * time, rolls that percentage. On success it spawns the grenade prefab borrowed from an
 * ExtractionPoint next to a random eligible player, over Photon as a room object in multiplayer or
 * with Instantiate otherwise. Activate then arms it: the human variant runs its own Initialize and
 * Spawn, while any other grenade gets a coroutine that waits for physics before starting the fuse.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using BrutalREPO.Core;

namespace BrutalREPO.Patches
{
    // =====================================================================
    // Boooom?!: случайные гранаты вблизи игроков. Только хост (authoritative spawn).
    // Чек идёт раз в секунду.
    // =====================================================================
    [HarmonyPatch(typeof(RoundDirector))]
    internal static class GrenadePatch
    {
        /// <summary>
        /// Shared by the chance roll, target choice and spawn jitter.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();

        /// <summary>
        /// Reset to zero rather than reduced by one, so time beyond a second is dropped.
        /// </summary>
        private static float _tickTimer;
        /// <summary>
        /// Cached after the first successful lookup and reused for every later spawn.
        /// </summary>
        private static PrefabRef _grenadePrefabRef;

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void Update_Postfix()
        {
            float chance = 0f;
            // Chances add up: two events at 5 give a 10% roll each second.
            foreach (var e in EventState.Active) chance += e.GrenadePercentChancePerSecond;
            if (chance <= 0f || !SemiFunc.IsMasterClientOrSingleplayer()) return;

            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) return;

            _tickTimer += Time.deltaTime;
            if (_tickTimer < 1f) return;
            _tickTimer = 0f;

            // NextDouble()*100 lies in [0,100), so chance 10 passes when the roll is under 10; any
            // chance of 100 or more always passes.
            if (Rng.NextDouble() * 100.0 >= chance) return;

            if (_grenadePrefabRef == null)
            {
                var point = Object.FindObjectOfType<ExtractionPoint>();
                // Without an ExtractionPoint grenade reference the spawn is skipped and the lookup
                // is retried on a later success.
                if (point == null || point.grenadeRef == null) return;
                _grenadePrefabRef = point.grenadeRef;
            }

            var targets = new List<PlayerAvatar>();
            foreach (var player in SemiFunc.PlayerGetAll())
            {
                if (player == null) continue;
                var tr = Traverse.Create(player);
                // Dead or disabled players are never targeted.
                if (tr.Field("deadSet").GetValue<bool>() || tr.Field("isDisabled").GetValue<bool>())
                    continue;
                targets.Add(player);
            }
            if (targets.Count == 0) return;

            var target = targets[Rng.Next(targets.Count)];
            // X and Z offsets fall in [-0.5, 0.5), and the grenade appears 0.6 units up.
            Vector3 jitter = new Vector3((float)(Rng.NextDouble() - 0.5), 0.6f, (float)(Rng.NextDouble() - 0.5));
            Vector3 spawnPos = target.transform.position + jitter;

            GameObject grenadeObject;
            if (SemiFunc.IsMultiplayer())
                grenadeObject = PhotonNetwork.InstantiateRoomObject(_grenadePrefabRef.ResourcePath, spawnPos, Quaternion.identity, 0, null);
            else
                grenadeObject = Object.Instantiate(_grenadePrefabRef.Prefab, spawnPos, Quaternion.identity);

            if (grenadeObject != null) Activate(grenadeObject);
        }

        // =================================================================
        //  АКТИВАЦИЯ ЗАСПАВНЕННОЙ ГРАНАТЫ.
        //  Заспавненный объект не проходит штатный флоу предмета, поэтому
        //  ждём, пока объект заспавнится физически (physGrabObject.spawned
        //  и не-кинематик), затем ставим isSpawnedGrenade = true и включаем
        //  ItemToggle.ToggleItem.
        // =================================================================
        private static void Activate(GameObject grenadeObject)
        {
            ItemGrenade grenade = grenadeObject.GetComponent<ItemGrenade>();
            if (grenade == null)
            {
                Plugin.Log.LogWarning("[BrutalREPO] Boooom?!: у заспавненного объекта нет ItemGrenade — активировать нечего.");
                return;
            }

            // ItemGrenadeHuman запускается собственными Initialize/Spawn.
            ItemGrenadeHuman humanVariant = grenadeObject.GetComponent<ItemGrenadeHuman>();
            if (humanVariant != null)
            {
                humanVariant.Initialize();
                humanVariant.Spawn();
                return;
            }

            // The coroutine runs on the grenade component itself, so it ends if that object is
            // destroyed.
            grenade.StartCoroutine(ActivateRoutine(grenadeObject, grenade));
        }

        private static IEnumerator ActivateRoutine(GameObject go, ItemGrenade grenade)
        {
            var physGrabObject = go.GetComponent<PhysGrabObject>();
            var rb = go.GetComponent<Rigidbody>();
            var toggle = go.GetComponent<ItemToggle>();

            // Ждём не дольше таймаута: объект должен заспавниться и перестать быть кинематиком.
            const float physTimeout = 5f;
            // Counts down frame time, so the wait lasts at most 5 seconds; after that the grenade
            // is armed anyway.
            float physWait = physTimeout;
            while (physWait > 0f && go != null)
            {
                // A missing Rigidbody counts as not kinematic, and a missing PhysGrabObject counts
                // as spawned.
                bool notKinematic = rb == null || !rb.isKinematic;
                bool settled = physGrabObject == null
                    || Traverse.Create(physGrabObject).Field("spawned").GetValue<bool>();
                if (notKinematic && settled) break;
                physWait -= Time.deltaTime;
                yield return null;
            }

            // Unity's null check also catches an object destroyed while waiting.
            if (go == null || toggle == null) yield break;

            grenade.isSpawnedGrenade = true;
            // UnityEngine.Random here gives a fuse of 2 to 3 seconds.
            grenade.tickTime = Random.Range(2f, 3f);
            toggle.ToggleItem(true, -1);
            // The upward impulse of 2 to 4 is applied only when physics is active on the body.
            if (rb != null && !rb.isKinematic)
                rb.AddForce(Vector3.up * Random.Range(2f, 4f), ForceMode.Impulse);
        }
    }
}
