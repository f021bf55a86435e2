/*
 * Reads and grants per-player upgrade levels, keyed by Steam ID, for every UpgradeType. Levels are
 * read from the StatsManager dictionaries, and grants call a PunManager method by name through
 * Harmony's Traverse. PickRandomOwnedType builds on GetCurrentLevel by checking every enum value,
 * so each UpgradeType used needs an entry in both tables.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace BrutalREPO.Core
{
	internal static class PlayerUpgrades
	{
		/// <summary>
		/// Names of the PunManager methods that Grant invokes by reflection, so a wrong name only
		/// shows up as a logged error at grant time.
		/// </summary>
		private static readonly Dictionary<UpgradeType, string> MethodNames = new Dictionary<UpgradeType, string>
		{
			{ UpgradeType.Health,           "UpgradePlayerHealth" },
			{ UpgradeType.Energy,           "UpgradePlayerEnergy" },
			{ UpgradeType.ExtraJump,        "UpgradePlayerExtraJump" },
			{ UpgradeType.MapPlayerCount,   "UpgradeMapPlayerCount" },
			{ UpgradeType.TumbleLaunch,     "UpgradePlayerTumbleLaunch" },
			{ UpgradeType.TumbleClimb,      "UpgradePlayerTumbleClimb" },
			{ UpgradeType.DeathHeadBattery, "UpgradeDeathHeadBattery" },
			{ UpgradeType.TumbleWings,      "UpgradePlayerTumbleWings" },
			{ UpgradeType.SprintSpeed,      "UpgradePlayerSprintSpeed" },
			{ UpgradeType.CrouchRest,       "UpgradePlayerCrouchRest" },
			{ UpgradeType.GrabStrength,     "UpgradePlayerGrabStrength" },
			{ UpgradeType.ThrowStrength,    "UpgradePlayerThrowStrength" },
			{ UpgradeType.GrabRange,        "UpgradePlayerGrabRange" },
		};

		/// <summary>
		/// Stored as getters rather than dictionaries so each read uses whichever
		/// StatsManager.instance exists at call time.
		/// </summary>
		private static readonly Dictionary<UpgradeType, Func<Dictionary<string, int>>> StatsDictionaries = new Dictionary<UpgradeType, Func<Dictionary<string, int>>>
		{
			{ UpgradeType.Health,           () => StatsManager.instance.playerUpgradeHealth },
			{ UpgradeType.Energy,           () => StatsManager.instance.playerUpgradeStamina },
			{ UpgradeType.ExtraJump,        () => StatsManager.instance.playerUpgradeExtraJump },
			{ UpgradeType.MapPlayerCount,   () => StatsManager.instance.playerUpgradeMapPlayerCount },
			{ UpgradeType.TumbleLaunch,     () => StatsManager.instance.playerUpgradeLaunch },
			{ UpgradeType.TumbleClimb,      () => StatsManager.instance.playerUpgradeTumbleClimb },
			{ UpgradeType.DeathHeadBattery, () => StatsManager.instance.playerUpgradeDeathHeadBattery },
			{ UpgradeType.TumbleWings,      () => StatsManager.instance.playerUpgradeTumbleWings },
			{ UpgradeType.SprintSpeed,      () => StatsManager.instance.playerUpgradeSpeed },
			{ UpgradeType.CrouchRest,       () => StatsManager.instance.playerUpgradeCrouchRest },
			{ UpgradeType.GrabStrength,     () => StatsManager.instance.playerUpgradeStrength },
			{ UpgradeType.ThrowStrength,    () => StatsManager.instance.playerUpgradeThrow },
			{ UpgradeType.GrabRange,        () => StatsManager.instance.playerUpgradeRange },
		};

		public static int GetCurrentLevel(string steamId, UpgradeType type)
		{
			// A missing StatsManager, an empty ID, a null dictionary or a player with no entry all
			// yield level 0.
			if (StatsManager.instance == null || string.IsNullOrEmpty(steamId))
				return 0;

			// A type missing from this table throws KeyNotFoundException here, and nothing in this
			// method catches it.
			Dictionary<string, int> dict = StatsDictionaries[type]();
			if (dict == null)
				return 0;

			return dict.GetValueOrDefault(steamId, 0);
		}

		public static UpgradeType? PickRandomOwnedType(string steamId, Random rng)
		{
			var owned = new List<UpgradeType>();
			foreach (UpgradeType t in Enum.GetValues(typeof(UpgradeType)))
			{
				// Owned means level above zero.
				if (GetCurrentLevel(steamId, t) > 0)
					owned.Add(t);
			}
			if (owned.Count == 0)
				return null;

			// With three owned types, rng.Next(3) returns 0, 1 or 2, so each type is equally
			// likely.
			return owned[rng.Next(owned.Count)];
		}

		public static void Grant(string steamId, UpgradeType type, int levels)
		{
			// Only zero is skipped, so negative levels are passed on unchanged.
			if (levels == 0 || PunManager.instance == null || string.IsNullOrEmpty(steamId))
				return;

			try
			{
				string methodName = MethodNames[type];
				// Traverse looks up the method by name and arguments, and GetValue performs the
				// call; failures from either step end up in the catch below.
				Traverse.Create(PunManager.instance).Method(methodName, steamId, levels).GetValue();
			}
			catch (Exception ex)
			{
				Plugin.Log.LogError($"[BrutalREPO] Не удалось выдать апгрейд {type} игроку {steamId}: {ex}");
			}
		}
	}
}
