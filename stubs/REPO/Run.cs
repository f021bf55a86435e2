// Stand-in for R.E.P.O.'s run: RunManager, StatsManager, PunManager, SemiFunc and the game's content (levels, shop items).
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using ItemType = SemiFunc.itemType;

public class Level : ScriptableObject { }

public class PrefabRef
{
    public string ResourcePath;
    public GameObject Prefab => Resources.Load<GameObject>(ResourcePath);
}

public class Item : ScriptableObject
{
    public SemiFunc.itemType itemType;
    public int maxAmount = 1;
    public PrefabRef prefab;
}

public static class SemiFunc
{
    public enum itemType { drone, orb, cart, item_upgrade, player_upgrade, power_crystal, grenade, melee, healthPack, gun, tracker, mine, pocket_cart, tool, vehicle }

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClient() => PhotonNetwork.IsMasterClient;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || IsMasterClient();

    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.levels.Contains(RunManager.instance.levelCurrent);
    public static bool RunIsShop() => RunManager.instance != null && RunManager.instance.levelCurrent == RunManager.instance.levelShop;

    public static int StatGetRunCurrency() => StatsManager.instance.runStats["currency"];
    public static void StatSetRunCurrency(int value) => StatsManager.instance.runStats["currency"] = value;

    public static PlayerAvatar PlayerAvatarLocal() => PlayerAvatar.instance;
    public static List<PlayerAvatar> PlayerGetAll() => new List<PlayerAvatar>(UnityEngine.Object.FindObjectsOfType<PlayerAvatar>());

    /// <summary>
    /// The colours and linger time are ignored and the message only goes to the console, whereas
    /// the game shows it on screen.
    /// </summary>
    public static void UIFocusText(string message, Color mainColor, Color flashColor, float lingerTime = 2f) =>
        Console.WriteLine("[UI] " + message);
}

public class RunManager : MonoBehaviour
{
    public enum ChangeLevelType { Normal }

    public static RunManager instance;
    public Level levelMainMenu = new Level { name = "Level - Main Menu" };
    public Level levelShop = new Level { name = "Level - Shop" };
    public List<Level> levels = new List<Level> { new Level { name = "Level - Manor" }, new Level { name = "Level - Arctic" } };
    public Level levelCurrent;
    public int levelsCompleted;
    public bool restarting;

    private void Awake() => instance = this;

    /// <summary>The game's boot: the persistent managers, the local player, then the main menu.</summary>
    public static RunManager StartRun(string localSteamId = "76561190000000001")
    {
        var go = new GameObject("Run");
        DontDestroyOnLoad(go);
        var stats = go.AddComponent<StatsManager>();
        go.AddComponent<PunManager>();
        go.AddComponent<InputManager>();
        stats.AddContent();
        PlayerAvatar.Spawn(localSteamId, "Player");
        var run = go.AddComponent<RunManager>();
        run.Load(run.levelMainMenu);
        return run;
    }

    /// <summary>After a failure the main menu, after a completed level the shop, else a level.</summary>
    public void ChangeLevel(bool _completedLevel, bool _levelFailed, ChangeLevelType _changeLevelType = ChangeLevelType.Normal)
    {
        // Levels come in a fixed turn here, levels[levelsCompleted % levels.Count]; for example,
        // from the shop after one completed level, levels[1 % 2] is Arctic. The game picks a level
        // at random.
        if (_levelFailed) { levelsCompleted = 0; Load(levelMainMenu); }
        else if (_completedLevel && SemiFunc.RunIsLevel()) { levelsCompleted++; Load(levelShop); }
        else Load(levels[levelsCompleted % levels.Count]);
    }

    // A new scene whose LevelGenerator generates the level at its Start.
    private void Load(Level level)
    {
        levelCurrent = level;
        restarting = true;
        Engine.LoadScene();
        var go = new GameObject(level.name);
        if (level == levelShop) go.AddComponent<ShopManager>();
        go.AddComponent<EnvironmentDirector>();
        go.AddComponent<LightManager>();
        go.AddComponent<EnemyDirector>();
        go.AddComponent<RoundDirector>();
        go.AddComponent<LevelGenerator>();
    }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    /// <summary>
    /// Only the currency key exists here, so reading any other run stat throws, whereas the game's
    /// runStats hold more keys.
    /// </summary>
    public Dictionary<string, int> runStats = new Dictionary<string, int> { ["currency"] = 0 };
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeHealth = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeStamina = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeExtraJump = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeMapPlayerCount = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeLaunch = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeTumbleClimb = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeDeathHeadBattery = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeTumbleWings = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeSpeed = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeCrouchRest = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeStrength = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeThrow = new Dictionary<string, int>();
    public Dictionary<string, int> playerUpgradeRange = new Dictionary<string, int>();

    private void Awake() => instance = this;

    // The game's shop items, each with a prefab in Resources.
    internal void AddContent()
    {
        // Nine items only, whereas the game's item list is far longer.
        AddItem("Item Cart Medium", ItemType.cart, 2);
        AddItem("Item Drone Battery", ItemType.drone, 2);
        AddItem("Item Melee Sword", ItemType.melee, 3);
        AddItem("Item Grenade Explosive", ItemType.grenade, 4, g => { g.AddComponent<ItemGrenade>(); g.AddComponent<ItemToggle>(); });
        AddItem("Item Health Pack Small", ItemType.healthPack, 10);
        AddItem("Item Upgrade Player Health", ItemType.player_upgrade, 10);
        AddItem("Item Upgrade Item Battery", ItemType.item_upgrade, 10);
        AddItem("Item Power Crystal", ItemType.power_crystal, 10);
        AddItem("Item Vehicle Semiscooter", ItemType.vehicle, 1);
    }

    private void AddItem(string itemName, ItemType type, int max, Action<GameObject> parts = null)
    {
        var prefab = GameObject.Prefab(itemName);
        prefab.AddComponent<PhysGrabObject>();
        prefab.AddComponent<Rigidbody>();
        parts?.Invoke(prefab);
        Resources.Register("Items/" + itemName, prefab);
        itemDictionary[itemName] = new Item { name = itemName, itemType = type, maxAmount = max, prefab = new PrefabRef { ResourcePath = "Items/" + itemName } };
    }
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    private void Awake() => instance = this;

    private static int Add(Dictionary<string, int> upgrades, string steamID, int value)
    {
        upgrades.TryGetValue(steamID, out var level);
        return upgrades[steamID] = level + value;
    }

    /// <summary>
    /// Only the count in StatsManager changes here, whereas the game also applies the upgrade to
    /// the player and sends it to the others in multiplayer.
    /// </summary>
    public int UpgradePlayerHealth(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeHealth, _steamID, value);
    public int UpgradePlayerEnergy(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeStamina, _steamID, value);
    public int UpgradePlayerExtraJump(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeExtraJump, _steamID, value);
    public int UpgradeMapPlayerCount(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeMapPlayerCount, _steamID, value);
    public int UpgradePlayerTumbleLaunch(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeLaunch, _steamID, value);
    public int UpgradePlayerTumbleClimb(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeTumbleClimb, _steamID, value);
    public int UpgradeDeathHeadBattery(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeDeathHeadBattery, _steamID, value);
    public int UpgradePlayerTumbleWings(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeTumbleWings, _steamID, value);
    public int UpgradePlayerSprintSpeed(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeSpeed, _steamID, value);
    public int UpgradePlayerCrouchRest(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeCrouchRest, _steamID, value);
    public int UpgradePlayerGrabStrength(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeStrength, _steamID, value);
    public int UpgradePlayerThrowStrength(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeThrow, _steamID, value);
    public int UpgradePlayerGrabRange(string _steamID, int value = 1) => Add(StatsManager.instance.playerUpgradeRange, _steamID, value);
}
