/*
 * Defines a rolled event as a set of multipliers, counts and flags, and applies the parts of the
 * active events that act once per roll. Each apply method sums, or ORs, the matching field across
 * EventState.Active, so several active events stack. Host-only work (run currency, the shop price
 * field, item spawns) is gated on SemiFunc.IsMasterClientOrSingleplayer. Local work (upgrades,
 * healing, upgrade theft) runs on each machine for its own avatar. Static roll-id fields stop
 * local effects and spawns from repeating within one roll, so the Try methods can be called
 * repeatedly until they succeed.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BrutalREPO.Core
{
    // ChaosEvent represents one game event roll (e.g. "Darkness" or "Ur time is gone").
    public class ChaosEvent
    {
        /// <summary>
        /// Id is the input to the name hash in PickDisplayName, so changing it changes which
        /// alternate name a given seed selects.
        /// </summary>
        public string Id;
        public string DisplayName;
        // Альтернативные имена вместо DisplayName, выбираются по сиду
        public List<string> AltNames = new List<string>();
        public EventTier Tier;
        public float WeightInTier = 1f;
        public int EnemyCountDeltaMin;
        public int EnemyCountDeltaMax;
        public bool ForceAllEnemyTypes;
        public string ForceSpecificEnemyExactName;
        public List<string> BanEnemyNamesContaining = new List<string>();
        public string ExclusivityGroup;

        /// <summary>
        /// Multipliers default to 1, the neutral value. Additive counts, percents and bonuses
        /// default to 0, so an event only has to set the fields it changes.
        /// </summary>
        public float ValuableValueMultiplier = 1f;
        public float ValuableFragilityMultiplier = 1f;
        public float ValuableCountMultiplier = 1f;
        public float EnemyHealthMultiplier = 1f;
        public float EnemySpeedMultiplier = 1f;
        public float EnemyDamageMultiplier = 1f;
        public float EnergyRegenMultiplier = 1f;
        public float HealthRegenIntervalSeconds = 20f;
        public int EnergyUpgradeLevels;
        public int HealthUpgradeLevels;
        public int StrengthUpgradeLevels;
        public int RandomUpgradeLevels;
        public float InstantHealPercent;
        public float HealthRegenPercentPerTick;
        public float EnemyCountMultiplier = 1f;
        public float PlayerSpeedMultiplier = 1f;
        public float PlayerDamageDealtMultiplier = 1f;
        /// <summary>
        /// Bounds are in dollars. ApplyHostOnlyEffects sums them over all active events and
        /// converts the result to thousands before adding it to run currency.
        /// </summary>
        public float CurrencyBonusMin;
        public float CurrencyBonusMax;
        /// <summary>
        /// This value is passed unchanged as the level delta to PlayerUpgrades.Grant on one random
        /// upgrade the victim owns.
        /// </summary>
        public int StealUpgradeLevels;
        /// <summary>
        /// The counts of all active events are added together, and that many items spawn near each
        /// living player.
        /// </summary>
        public int SuppliesItemCount;
        /// <summary>
        /// The flag is ORed across events, so each living player gets at most one vehicle however
        /// many events set it.
        /// </summary>
        public bool SpawnSemiscooter;
        public Color FogColor = Color.black;
        public float FogEndDistance = 10f;
        public float ShopPriceMultiplier = 1f;
        public float ExtractionMoneyMultiplier = 1f;
        public float ExtractionBonusDollars;
        public float GrenadePercentChancePerSecond;
        public float EnemyOrbChance;
        public float EnemyOrbValueMultiplier = 1f;
        public bool NoExtractionMoney;
        public bool NoEnemyOrbs;
        public float CarryingValuableSpeedMultiplier = 1f;
        public bool FillChargingStation;
        public float LightIntensityMultiplier = 1f;
        public float HaulGoalMultiplier = 1f;
        public float TimeLimitSeconds;
        public bool GrantExtraLife;
        public bool DarknessBoost;
        public bool TintEnemiesDark;
        public bool TintLightsRed;
        public bool TriggerFullBlackout;
        public bool TriggerFog;
        public bool TrickOrTreat;
        public float DodgeChancePercent;
        public bool InvertMouseX;
        public bool PartyLights;
        /// <summary>
        /// Only the identity fields are set here. Every effect field keeps its default until the
        /// caller assigns it.
        /// </summary>
        public ChaosEvent(string id, string displayName, EventTier tier)
        {
            Id = id;
            DisplayName = displayName;
            Tier = tier;
        }

        // Выбирает имя по сиду: хэш от Id и сида, одинаковый у всех игроков.
        public string PickDisplayName(int seed)
        {
            // With no alternates, DisplayName is returned for every seed.
            if (AltNames == null || AltNames.Count == 0) return DisplayName;
            unchecked
            {
                // FNV-1a runs over the Id characters, then the seed is mixed in and one xorshift
                // spreads the high bits. Every player with the same Id and seed therefore gets the
                // same index.
                uint h = 2166136261u; // FNV-1a 32-bit
                foreach (char c in Id) h = (h ^ c) * 16777619u;
                h ^= (uint)seed;
                h *= 16777619u;
                h ^= h >> 15;
                // Example: with two alternate names, count is 3. A hash of 0 mod 3 gives
                // DisplayName, 1 gives AltNames[0], and 2 gives AltNames[1].
                int count = AltNames.Count + 1; // основное имя + альтернативные
                int index = (int)(h % (uint)count);
                return index == 0 ? DisplayName : AltNames[index - 1];
            }
        }
    }

    // Применение эффектов ивентов: хостовые (валюта, цены магазина, спавн предметов)
    // и локальные для каждого игрока (апгрейды, лечение, кража апгрейда).
    internal static class EventApplier
    {
        /// <summary>
        /// This generator is per process and is not seeded from the roll. Currency amounts, random
        /// upgrade types and spawn choices are not shared between machines.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();
        // чтобы локальные эффекты применялись один раз за ролл
        private static int _lastAppliedRollId = -1;
        // исходный множитель цен магазина, запоминается при первом применении
        private static float _baseShopMultiplier = -1f;
        /// <summary>
        /// Shop pricing is applied first and does its own host check. The currency bonus then runs
        /// only when the summed maximum is positive.
        /// </summary>
        public static void ApplyHostOnlyEffects()
        {
            ApplyShopPricing();
            float minSum = 0f;
            float maxSum = 0f;
            foreach (var ev in EventState.Active)
            {
                minSum += ev.CurrencyBonusMin;
                maxSum += ev.CurrencyBonusMax;
            }
            // If the summed maximum is zero or negative, nothing is added, even when the summed
            // minimum is positive.
            if (maxSum <= 0f) return;
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            // валюта рана хранится в тысячах долларов
            int dollars = Mathf.RoundToInt((minSum >= maxSum ? minSum : (float)(Rng.NextDouble() * (maxSum - minSum) + minSum)) / 1000f);
            if (dollars != 0)
                SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + dollars);
        }
        // Цены магазина: исходный множитель умножается на EventState.ShopPriceMultiplier
        public static void ApplyShopPricing()
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || ShopManager.instance == null) return;
            try
            {
                Traverse t = Traverse.Create(ShopManager.instance).Field("itemValueMultiplier");
                // The base is captured only while the sentinel is negative. Later calls set base
                // times the current multiplier instead of scaling an already-scaled value again.
                if (_baseShopMultiplier < 0f) _baseShopMultiplier = t.GetValue<float>();
                t.SetValue(_baseShopMultiplier * EventState.ShopPriceMultiplier);
            }
            catch (System.Exception e)
            {
                // On failure the shop multiplier keeps whatever value it had.
                Plugin.Log.LogError($"[BrutalREPO] Не удалось выставить цену магазина: {e}");
            }
        }
        // Только хост: копит доллары и добавляет в валюту рана целыми тысячами
        public static void AddDollarsToRunCurrency(float dollars)
        {
            // Zero or negative amounts, and calls on non-hosts, are ignored.
            if (dollars <= 0f || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            // Fractions carry over between calls. Example: 400 dollars makes the carry 0.4. A
            // later 700 dollars raises it to 1.1, so 1 is added to run currency and 0.1 remains.
            _dollarCarry += dollars / 1000f;
            int whole = Mathf.FloorToInt(_dollarCarry);
            if (whole <= 0) return;
            _dollarCarry -= whole;
            SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + whole);
        }
        /// <summary>
        /// The carry is static and only whole units are subtracted, so leftover fractions persist
        /// across rolls.
        /// </summary>
        private static float _dollarCarry = 0f;
        // Для локального игрока: апгрейды, лечение и кража апгрейда; один раз за ролл.
        public static void TryApplyLocalPlayerEffects()
        {
            // Each early return comes before the roll id is recorded. If the avatar or steamID is
            // not ready yet, a later call applies the effects.
            if (!EventState.HasAnyEffect) return;
            PlayerAvatar avatar = SemiFunc.PlayerAvatarLocal();
            if (avatar == null) return; // аватара ещё нет: повторная попытка будет позже
            string steamId = Traverse.Create(avatar).Field("steamID").GetValue<string>();
            if (string.IsNullOrEmpty(steamId)) return;
            if (_lastAppliedRollId == EventState.RollId) return;
            int energyLevels = 0;
            int healthLevels = 0;
            int strengthLevels = 0;
            int randomLevels = 0;
            float healPercent = 0f;
            foreach (var ev in EventState.Active)
            {
                energyLevels += ev.EnergyUpgradeLevels;
                healthLevels += ev.HealthUpgradeLevels;
                strengthLevels += ev.StrengthUpgradeLevels;
                randomLevels += ev.RandomUpgradeLevels;
                healPercent += ev.InstantHealPercent;
            }
            // Zero totals skip the call. Non-zero totals, including negative ones, are passed to
            // Grant.
            if (energyLevels != 0) PlayerUpgrades.Grant(steamId, UpgradeType.Energy, energyLevels);
            if (healthLevels != 0) PlayerUpgrades.Grant(steamId, UpgradeType.Health, healthLevels);
            if (strengthLevels != 0) PlayerUpgrades.Grant(steamId, UpgradeType.GrabStrength, strengthLevels);
            if (randomLevels != 0)
            {
                Array enumValues = Enum.GetValues(typeof(UpgradeType));
                // One type is drawn uniformly from all UpgradeType values, and the whole random
                // total goes to that single type.
                UpgradeType rt = (UpgradeType)enumValues.GetValue(Rng.Next(enumValues.Length));
                PlayerUpgrades.Grant(steamId, rt, randomLevels);
            }
            if (healPercent > 0f && avatar.playerHealth != null)
            {
                int maxHealth = Traverse.Create(avatar.playerHealth).Field("maxHealth").GetValue<int>();
                // Percents add across events. Example: 25 and 50 give 75, so a player with
                // maxHealth 100 heals 75.
                int heal = Mathf.RoundToInt(maxHealth * (healPercent / 100f));
                if (heal > 0) avatar.playerHealth.Heal(heal, true);
            }
            // Кража: жертва, выбранная хостом, теряет уровни случайного имеющегося апгрейда
            string victim = EventState.StealVictimSteamId;
            // The host chooses the victim and each machine compares it with its own steamID, so
            // only the victim's game removes an upgrade.
            if (!string.IsNullOrEmpty(victim) && victim == steamId)
            {
                int stealUpgradeLevels = 0;
                foreach (var ev in EventState.Active) stealUpgradeLevels += ev.StealUpgradeLevels;
                if (stealUpgradeLevels != 0)
                {
                    UpgradeType? rt = PlayerUpgrades.PickRandomOwnedType(steamId, Rng);
                    if (rt.HasValue) PlayerUpgrades.Grant(steamId, rt.Value, stealUpgradeLevels);
                    else Plugin.Log.LogInfo("[BrutalREPO] Who steal my upgrade!!: у жертвы нет ни одного апгрейда — красть нечего.");
                }
            }
            // The roll is marked only after every effect has run, so a roll counts as applied only
            // once this point is reached.
            _lastAppliedRollId = EventState.RollId;
        }
        private static int _lastSpawnedRollId = -1;
        // Сколько времени прошло после генерации уровня
        private static float _generatedWait = 0f;
        // Только хост: через 3 с после генерации уровня спавнит предметы и самокат рядом с каждым живым игроком,
        // один раз за ролл.
        public static void TryApplyDelayedSpawns()
        {
            if (!EventState.HasAnyEffect || _lastSpawnedRollId == EventState.RollId) return;
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            // The wait resets while no level is generated, so the 3 s delay always counts from the
            // latest completed generation.
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated) { _generatedWait = 0f; return; }
            int suppliesCount = 0;
            bool spawnScooter = false;
            foreach (var ev in EventState.Active)
            {
                suppliesCount += ev.SuppliesItemCount;
                spawnScooter |= ev.SpawnSemiscooter;
            }
            // With no supplies and no vehicle, the method returns before the timer starts and
            // before the roll is marked.
            if (suppliesCount == 0 && !spawnScooter) return;
            // The delay is built from frame deltas, so it matches 3 real seconds only when this is
            // called every frame.
            _generatedWait += Time.deltaTime;
            if (_generatedWait < 3f) return;
            List<PlayerAvatar> players = SemiFunc.PlayerGetAll();
            if (players == null || players.Count == 0) return;
            // The roll is marked before the loop. Players skipped as dead or disabled get nothing
            // later for this roll.
            _lastSpawnedRollId = EventState.RollId;
            foreach (var pa in players)
            {
                if (pa == null) continue;
                Traverse pt = Traverse.Create(pa);
                // These private flags are read by reflection, and a player is skipped if either
                // one is true.
                if (pt.Field("deadSet").GetValue<bool>() || pt.Field("isDisabled").GetValue<bool>())
                    continue; // мёртвый или отключённый игрок
                if (suppliesCount > 0) SpawnRandomShopItemsNear(pa, suppliesCount);
                if (spawnScooter) SpawnScooterNear(pa);
            }
        }
        // Спавнит случайный доступный vehicle в 2 м перед игроком
        internal static void SpawnScooterNear(PlayerAvatar playerAvatar)
        {
            // Only vehicles whose purchased count is still below maxAmount are candidates.
            List<Item> candidates = GetItemsByType(SemiFunc.itemType.vehicle)
                .FindAll(i => OwnedCount(i) < i.maxAmount);
            if (candidates.Count == 0)
            {
                Plugin.Log.LogWarning("[BrutalREPO] Semiscouters!: нет доступного vehicle (нет в itemDictionary или уже куплен максимум).");
                return;
            }
            Item scooter = candidates[Rng.Next(candidates.Count)];
            // The vehicle appears 2 m along the player's facing direction with identity rotation.
            Vector3 spawnPos = playerAvatar.transform.position + playerAvatar.transform.forward * 2f;
            SpawnItemAt(scooter, spawnPos);
        }

        internal static void SpawnRandomShopItemsNear(PlayerAvatar playerAvatar, int count)
        {
            // Исключаются vehicle, апгрейды, кристаллы и аптечки
            var ignored = new HashSet<SemiFunc.itemType>
            {
                SemiFunc.itemType.vehicle,
                SemiFunc.itemType.player_upgrade,
                SemiFunc.itemType.item_upgrade,
                SemiFunc.itemType.healthPack,
                SemiFunc.itemType.power_crystal,
            };
            var candidates = new List<Item>();
            if (StatsManager.instance != null)
            {
                foreach (Item it in StatsManager.instance.itemDictionary.Values)
                {
                    if (it == null || it.prefab == null) continue;
                    if (ignored.Contains(it.itemType)) continue;
                    // This uses the same purchased-count limit as the vehicle spawn.
                    if (OwnedCount(it) >= it.maxAmount) continue; // уже есть максимум
                    candidates.Add(it);
                }
            }
            if (candidates.Count == 0)
            {
                Plugin.Log.LogWarning("[BrutalREPO] Supples!: StatsManager.instance.itemDictionary пуст или недоступен.");
                return;
            }
            // Picks may repeat. SpawnItemAt increments the purchased count, so an item that
            // reaches maxAmount is removed, and the loop ends early once no candidates remain.
            for (int i = 0; i < count; i++)
            {
                Item it = candidates[Rng.Next(candidates.Count)];
                // небольшое случайное смещение вокруг игрока
                Vector3 offset = new Vector3((float)(Rng.NextDouble() - 0.5) * 1.5f, 0.5f,
                                             (float)(Rng.NextDouble() - 0.5) * 1.5f);
                SpawnItemAt(it, playerAvatar.transform.position + offset);
                if (OwnedCount(it) >= it.maxAmount) candidates.Remove(it); // дошёл до максимума
                if (candidates.Count == 0) break;
            }
        }

        private static void SpawnItemAt(Item item, Vector3 position)
        {
            if (item == null || item.prefab == null) return;
            bool spawned;
            // In multiplayer the item is a Photon room object created from its ResourcePath. In
            // singleplayer the prefab is instantiated directly.
            if (SemiFunc.IsMultiplayer())
            {
                // InstantiateRoomObject создаёт объект у всех игроков
                GameObject netObj = PhotonNetwork.InstantiateRoomObject(item.prefab.ResourcePath, position, Quaternion.identity);
                spawned = netObj != null;
                if (!spawned)
                    Plugin.Log.LogWarning($"[BrutalREPO] InstantiateRoomObject вернул null для \"{item.prefab.ResourcePath}\" ({item.name}).");
            }
            else
            {
                if (item.prefab.Prefab == null)
                {
                    Plugin.Log.LogWarning($"[BrutalREPO] item.prefab.Prefab == null для {item.name}.");
                    return;
                }
                UnityEngine.Object.Instantiate(item.prefab.Prefab, position, Quaternion.identity);
                spawned = true;
            }
            // Spawned items are counted as purchased, so OwnedCount includes them in the maxAmount
            // limit. A missing key starts from 0.
            if (spawned && StatsManager.instance != null)
            {
                var purchased = StatsManager.instance.itemsPurchased;
                purchased.TryGetValue(item.name, out int current);
                purchased[item.name] = current + 1;
            }
        }

        /// <summary>
        /// A missing StatsManager, a null item or an unknown name all count as 0 owned.
        /// </summary>
        private static int OwnedCount(Item item)
        {
            if (StatsManager.instance == null || item == null) return 0;
            StatsManager.instance.itemsPurchased.TryGetValue(item.name, out int c);
            return c;
        }

        /// <summary>
        /// The list is empty when StatsManager is missing, which makes SpawnScooterNear log a
        /// warning and spawn nothing.
        /// </summary>
        private static List<Item> GetItemsByType(SemiFunc.itemType type)
        {
            var result = new List<Item>();
            if (StatsManager.instance == null) return result;
            foreach (Item it in StatsManager.instance.itemDictionary.Values)
            {
                if (it != null && it.prefab != null && it.itemType == type) result.Add(it);
            }
            return result;
        }
    }
}
