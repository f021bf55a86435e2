/*
 * Defines a fixed catalogue of ChaosEvent entries, grouped into one static list per EventTier, and
 * a lookup of every entry by its Id. Callers either fetch a whole tier's list through ForTier or
 * resolve a single event through TryGetById. Both draw on the same list instances, so the lists
 * are shared state for the whole program. The id index is built once, during static
 * initialization, from the lists as they stand at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrutalREPO.Core
{
	/// <summary>
	/// Every list below is declared before ById, and C# runs static field initializers in textual
	/// order, so BuildIndex sees the lists already filled. Moving ById above them would hand AddAll
	/// null lists and fail type initialization.
	/// </summary>
	internal static class EventTable
	{
		/// <summary>
		/// Each entry is built by the constructor with an id, a title string and its tier, then
		/// adjusted by an object initializer. Within each list, the tier passed to the constructor
		/// matches the list the entry sits in.
		/// </summary>
		public static readonly List<ChaosEvent> ShopOnly = new List<ChaosEvent>
		{
			new ChaosEvent("discounts", "Today is discounts!", EventTier.ShopOnly)
			{
				// The two shop entries set the same property on opposite sides of 1, at 0.75 and
				// 1.35.
				ShopPriceMultiplier = 0.75f
			},
			new ChaosEvent("inflation", "Inflation", EventTier.ShopOnly)
			{
				ShopPriceMultiplier = 1.35f
			}
		};

		/// <summary>
		/// The fields are readonly, but the List objects themselves are mutable. Entries added or
		/// removed at runtime show up through ForTier but not in ById, which was filled only once.
		/// </summary>
		public static readonly List<ChaosEvent> VeryGood = new List<ChaosEvent>
		{
			new ChaosEvent("here_live_bussisman", "Here live bussisman?", EventTier.VeryGood)
			{
				// AltNames appears only on some entries. Where it is omitted, it keeps whatever
				// default ChaosEvent gives it.
				ValuableValueMultiplier = 1.45f
			},
			new ChaosEvent("the_weakest_of_today", "The weakest of today", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Mobs now gone" },
				EnemyHealthMultiplier = 0.5f
			},
			new ChaosEvent("less_resistance", "Less resistance", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Some mobs just dissapered" },
				EnemyCountDeltaMin = -4,
				EnemyCountDeltaMax = -1
			},
			new ChaosEvent("lit_energy", "Lit Energy", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Something happen with Stamina", "I show speed!" },
				EnergyRegenMultiplier = 3f
			},
			new ChaosEvent("healthy_help", "Healthy help", EventTier.VeryGood)
			{
				AltNames = new List<string> { "I feel healthy", "U got heal module!" },
				HealthRegenPercentPerTick = 0.75f,
				HealthRegenIntervalSeconds = 10f
			},
			new ChaosEvent("extra_power", "Extra power", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Much power crystals!" },
				FillChargingStation = true
			},
			new ChaosEvent("give_me_one_chance", "Give me one chance", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Second Wind", "One More Try" },
				GrantExtraLife = true
			},
			new ChaosEvent("supples", "Supples!", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Taxman gives u gift" },
				SuppliesItemCount = 3
			},
			new ChaosEvent("extraction_boost", "Extraction Boost", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Half slice of the Extraction", "Hope, less work" },
				HaulGoalMultiplier = 0.5f
			},
			new ChaosEvent("overtime", "Overtime", EventTier.VeryGood)
			{
				ExtractionMoneyMultiplier = 1.5f
			},
			new ChaosEvent("semiscouters", "Semiscouters!", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Wheels Up", "Scooter Gang" },
				SpawnSemiscooter = true
			},
			new ChaosEvent("karma", "Good karma", EventTier.VeryGood)
			{
				StrengthUpgradeLevels = 1,
				HealthUpgradeLevels = 2
			},
			new ChaosEvent("party_time", "Party Time", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Disco Night", "Dance Floor" },
				PartyLights = true
			},
			new ChaosEvent("overpower", "OverPower", EventTier.VeryGood)
			{
				PlayerDamageDealtMultiplier = 1.5f
			},
			new ChaosEvent("mr_beast_gives_money", "Mr.Beast gives u money", EventTier.VeryGood)
			{
				AltNames = new List<string> { "Sponsors" },
				CurrencyBonusMin = 9000f,
				CurrencyBonusMax = 14000f
			}
		};

		/// <summary>
		/// Several Good entries tune the same property with different strengths, such as fragility
		/// 0.8 versus 0.7. Whatever chooses between them should not assume one entry per property.
		/// </summary>
		public static readonly List<ChaosEvent> Good = new List<ChaosEvent>
		{
			new ChaosEvent("reinforced_valuables", "Reinforced valuables", EventTier.Good)
			{
				// BanEnemyNamesContaining, further down, holds name fragments, not full names.
				// ForceSpecificEnemyExactName in the Bad tier carries complete strings such as
				// "Enemy - Hunter".
				ValuableFragilityMultiplier = 0.8f
			},
			new ChaosEvent("silver_scrap", "Silver scrap?", EventTier.Good)
			{
				ValuableFragilityMultiplier = 0.7f
			},
			new ChaosEvent("tax_for_taxman", "Tax for taxman", EventTier.Good)
			{
				ValuableValueMultiplier = 1.15f
			},
			new ChaosEvent("just_be_happy", "Just be happy", EventTier.Good)
			{
				EnergyUpgradeLevels = 2,
				HealthUpgradeLevels = 1
			},
			new ChaosEvent("taxman_support", "Taxman Support", EventTier.Good)
			{
				AltNames = new List<string> { "Quota Cut" },
				HaulGoalMultiplier = 0.85f
			},
			new ChaosEvent("fresh_start", "Fresh start", EventTier.Good)
			{
				AltNames = new List<string> { "Heal zap" },
				InstantHealPercent = 100f
			},
			new ChaosEvent("extra_help", "Extra help", EventTier.Good)
			{
				AltNames = new List<string> { "Perks!" },
				RandomUpgradeLevels = 1
			},
			new ChaosEvent("no_blind_dudes", "No blind dudes", EventTier.Good)
			{
				BanEnemyNamesContaining = new List<string> { "Hunter" }
			},
			new ChaosEvent("no_dogs", "No dogs", EventTier.Good)
			{
				AltNames = new List<string> { "Muzzle" },
				BanEnemyNamesContaining = new List<string> { "Elsa" }
			},
			new ChaosEvent("no_childrens", "No childrens", EventTier.Good)
			{
				BanEnemyNamesContaining = new List<string> { "Gnome", "Shadow" }
			},
			new ChaosEvent("haste", "Haste", EventTier.Good)
			{
				AltNames = new List<string> { "Much faster, than yesterday" },
				PlayerSpeedMultiplier = 1.2f
			},
			new ChaosEvent("dodge", "Dodge!", EventTier.Good)
			{
				AltNames = new List<string> { "Evasion", "Lucky Dodge" },
				DodgeChancePercent = 15f
			}
		};

		/// <summary>
		/// There are three Pleasant entries. Each sets only one or two effect properties.
		/// </summary>
		public static readonly List<ChaosEvent> Pleasant = new List<ChaosEvent>
		{
			new ChaosEvent("medic_arrived", "Medic arrived", EventTier.Pleasant)
			{
				InstantHealPercent = 50f
			},
			new ChaosEvent("spare_change", "Spare change", EventTier.Pleasant)
			{
				ExtractionBonusDollars = 1500f
			},
			new ChaosEvent("coin", "Lucky coin", EventTier.Pleasant)
			{
				EnemyOrbChance = 0.15f,
				EnemyOrbValueMultiplier = 1.5f
			}
		};

		/// <summary>
		/// "someone_is_watching" uses no object initializer, so every property stays at its
		/// ChaosEvent default. The other two Neutral entries set only AltNames.
		/// </summary>
		public static readonly List<ChaosEvent> Neutral = new List<ChaosEvent>
		{
			new ChaosEvent("nothing", "Nothing", EventTier.Neutral)
			{
				// The Neutral entries carry ids and names, but none of them sets an effect
				// property.
				AltNames = new List<string> { "Blank", "Empty" }
			},
			new ChaosEvent("loves", "Loves", EventTier.Neutral)
			{
				AltNames = new List<string> { "Love Potion", "Sweet Nothings" }
			},
			new ChaosEvent("someone_is_watching", "Someone is watching", EventTier.Neutral)
		};

		/// <summary>
		/// This list is empty. ForTier(EventTier.Unfortunate) therefore returns a list with zero
		/// entries, and any random pick from it must handle Count == 0. It still takes part in
		/// BuildIndex, where it simply adds nothing.
		/// </summary>
		public static readonly List<ChaosEvent> Unfortunate = new List<ChaosEvent>();

		/// <summary>
		/// Entries sharing an ExclusivityGroup string share it across tiers. "fog_or_blackout"
		/// appears in both Bad and ReallyBad, so the strings must match exactly for the groups to
		/// line up.
		/// </summary>
		public static readonly List<ChaosEvent> Bad = new List<ChaosEvent>
		{
			new ChaosEvent("strongerthanyesterday", "Stronger, than yesterday", EventTier.Bad)
			{
				// Most Bad entries from "blind_dumbasses" onward pair one exact enemy name with
				// the "guaranteed_mob" group. Adding another such entry means reusing that exact
				// group string.
				EnemyHealthMultiplier = 1.5f
			},
			new ChaosEvent("carefully", "Carefully", EventTier.Bad)
			{
				AltNames = new List<string> { "They now bit stronger" },
				EnemyDamageMultiplier = 1.25f
			},
			new ChaosEvent("hunger", "Hunger", EventTier.Bad)
			{
				EnergyRegenMultiplier = 0.5f
			},
			new ChaosEvent("fat", "Fat", EventTier.Bad)
			{
				PlayerSpeedMultiplier = 0.9f
			},
			new ChaosEvent("darkness", "Darkness", EventTier.Bad)
			{
				AltNames = new List<string> { "Blackout", "Lights Out" },
				ExclusivityGroup = "fog_or_blackout",
				DarknessBoost = true,
				LightIntensityMultiplier = 0.3f
			},
			new ChaosEvent("i_didnt_see_my_friend", "I didn't see my friend!", EventTier.Bad)
			{
				AltNames = new List<string> { "Today is... Foggy!" },
				ExclusivityGroup = "fog_or_blackout",
				TriggerFog = true,
				FogEndDistance = 10f
			},
			new ChaosEvent("blind_dumbasses", "Blind dumbasses", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Hunter",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("its_no_bike_land", "It's no bike land", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Tricycle",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("i_hate_ur_birthday", "I hate ur birthday", EventTier.Bad)
			{
				AltNames = new List<string> { "Party crasher" },
				ForceSpecificEnemyExactName = "Enemy - Birthday Boy",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("i_hope_u_like_dogs", "I hope, u like dogs", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Elsa",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("i_wouldnt_advise_looking", "I wouldn't advise looking at it...", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Shadow",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("tick_tick_tick", "Tick tick tick", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Tick",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("ahaah_animals", "Ahaah, animals", EventTier.Bad)
			{
				AltNames = new List<string> { "Wild Pack" },
				ForceSpecificEnemyExactName = "Enemy - Animal",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("bom_bom_and_boom", "Bom bom and boom", EventTier.Bad)
			{
				AltNames = new List<string> { "Explosives dumbasses" },
				ForceSpecificEnemyExactName = "Enemy Group - 6 Bangs",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("i_dont_want_see_u", "This is angry office guy?..", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Bowtie",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("headcrab", "Headcrab", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Head Grabber",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("kidnapping", "Kidnapping", EventTier.Bad)
			{
				AltNames = new List<string> { "Hidden boss" },
				ForceSpecificEnemyExactName = "Enemy - Hidden",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("i_didnt_like_when_u_look_me", "Robbers?", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy - Robe",
				ExclusivityGroup = "guaranteed_mob"
			},
			new ChaosEvent("do_not_touch_my_scrap", "DO NOT TOUCH MY SCRAP!!!", EventTier.Bad)
			{
				ForceSpecificEnemyExactName = "Enemy Group - 10 Gnomes",
				ExclusivityGroup = "guaranteed_mob"
			}
		};

		/// <summary>
		/// Some entries here combine many properties at once. "we_die_in_the_dark", for example,
		/// sets fog, blackout, darkness, tint and enemy count together.
		/// </summary>
		public static readonly List<ChaosEvent> ReallyBad = new List<ChaosEvent>
		{
			new ChaosEvent("losttransmitter", "Lost tr.an..smit..ter", EventTier.ReallyBad)
			{
				// All three enemy factors are set to the same value, 2.
				EnemyHealthMultiplier = 2f,
				EnemySpeedMultiplier = 2f,
				EnemyDamageMultiplier = 2f
			},
			new ChaosEvent("who_steal_my_upgrade", "Who steal my upgrade!!", EventTier.ReallyBad)
			{
				StealUpgradeLevels = -1
			},
			new ChaosEvent("boooom", "Boooom?!", EventTier.ReallyBad)
			{
				GrenadePercentChancePerSecond = 1f
			},
			new ChaosEvent("we_die_in_the_dark", "We die in the dark", EventTier.ReallyBad)
			{
				ExclusivityGroup = "fog_or_blackout",
				TriggerFullBlackout = true,
				TriggerFog = true,
				FogEndDistance = 6f,
				DarknessBoost = true,
				TintEnemiesDark = true,
				EnemyCountMultiplier = 2f
			},
			new ChaosEvent("oceanblood", "An ocean of blood", EventTier.ReallyBad)
			{
				ExclusivityGroup = "fog_or_blackout",
				TriggerFog = true,
				FogColor = new Color(0.3f, 0f, 0.04f),
				FogEndDistance = 8f,
				TintLightsRed = true,
				EnemySpeedMultiplier = 2f,
				EnemyHealthMultiplier = 5f
			},
			new ChaosEvent("wheres_my_grade", "Where's my grade??", EventTier.ReallyBad)
			{
				AltNames = new List<string> { "No Orbs", "Orb Denied" },
				NoEnemyOrbs = true
			},
			new ChaosEvent("tooweight", "Too weight", EventTier.ReallyBad)
			{
				CarryingValuableSpeedMultiplier = 0.65f
			},
			new ChaosEvent("trick_or_treat", "Trick or Treat!", EventTier.ReallyBad)
			{
				AltNames = new List<string> { "Random Chaos", "Mystery Box" },
				ExclusivityGroup = "fog_or_blackout",
				TriggerFog = true,
				FogEndDistance = 12f,
				TrickOrTreat = true
			}
		};

		/// <summary>
		/// The TooMuchBad tier has four entries.
		/// </summary>
		public static readonly List<ChaosEvent> TooMuchBad = new List<ChaosEvent>
		{
			new ChaosEvent("every_every_and_every", "Not so much diffrence?", EventTier.TooMuchBad)
			{
				// Min and max are equal here, so the count delta is fixed at 6 rather than a
				// range. Compare "less_resistance", which spans -4 to -1.
				EnemyCountDeltaMin = 6,
				EnemyCountDeltaMax = 6
			},
			new ChaosEvent("ur_time_is_gone", "Ur time is gone", EventTier.TooMuchBad)
			{
				TimeLimitSeconds = 1500f
			},
			new ChaosEvent("collector", "The collector", EventTier.TooMuchBad)
			{
				NoExtractionMoney = true
			},
			new ChaosEvent("right_is_left", "Right it's left, left it's right", EventTier.TooMuchBad)
			{
				AltNames = new List<string> { "Inverted", "Mirror Controls" },
				InvertMouseX = true
			}
		};

		/// <summary>
		/// Built exactly once, on first use of the class, from the lists above.
		/// </summary>
		private static readonly Dictionary<string, ChaosEvent> ById = BuildIndex();

		/// <summary>
		/// Maps a tier to the shared list instance itself, not a copy, so a caller that modifies
		/// the result changes the table for everyone.
		/// </summary>
		public static List<ChaosEvent> ForTier(EventTier tier)
		{
			// The switch has one case per tier list declared above.
			switch (tier)
			{
				case EventTier.ShopOnly:   return ShopOnly;
				case EventTier.VeryGood:   return VeryGood;
				case EventTier.Good:       return Good;
				case EventTier.Pleasant:   return Pleasant;
				case EventTier.Neutral:    return Neutral;
				case EventTier.Unfortunate:return Unfortunate;
				case EventTier.Bad:        return Bad;
				case EventTier.ReallyBad:  return ReallyBad;
				case EventTier.TooMuchBad: return TooMuchBad;
				// Any EventTier value without a case here, such as a cast integer, quietly falls
				// back to the Neutral list instead of throwing.
				default:                   return Neutral;
			}
		}

		/// <summary>
		/// Lists are added in declaration order, and each Id is written with the indexer, not Add.
		/// If two lists held the same Id, the later list's entry would silently replace the earlier
		/// one instead of raising a duplicate-key error.
		/// </summary>
		private static Dictionary<string, ChaosEvent> BuildIndex()
		{
			// Uses the default string comparer, so lookups are case-sensitive. "Karma" would not
			// find "karma".
			var dict = new Dictionary<string, ChaosEvent>();
			// A local function, so that each tier list is walked by the same loop and every entry
			// lands in the one dictionary.
			void AddAll(List<ChaosEvent> list)
			{
				// An empty list, like Unfortunate, adds nothing and causes no error.
				foreach (ChaosEvent ev in list)
					dict[ev.Id] = ev;
			}
			// This call order decides which entry wins on a duplicate Id. Later calls override
			// earlier ones.
			AddAll(ShopOnly);
			AddAll(VeryGood);
			AddAll(Good);
			AddAll(Pleasant);
			AddAll(Neutral);
			AddAll(Unfortunate);
			AddAll(Bad);
			AddAll(ReallyBad);
			AddAll(TooMuchBad);
			return dict;
		}

		/// <summary>
		/// Returns false and sets chaosEvent to null for an unknown id. A null id makes
		/// Dictionary.TryGetValue throw ArgumentNullException rather than return false.
		/// </summary>
		public static bool TryGetById(string id, out ChaosEvent chaosEvent)
		{
			// Reads the index built at static initialization, so the result reflects the lists as
			// they were then.
			return ById.TryGetValue(id, out chaosEvent);
		}
	}
}
