// Stand-in for R.E.P.O.'s player: avatar, health, controller, grabber, input and flashlight.
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public PlayerHealth playerHealth;
    public string playerName;
    public string steamID;
    public bool deadSet;
    public bool isDisabled;

    // The first avatar of the process is the local player's.
    private void Awake()
    {
        if (instance == null) instance = this;
        playerHealth = GetComponent<PlayerHealth>();
    }

    private void Start() => AddToStatsManagerRPC(playerName, steamID);

    /// <summary>A player joining the run, kept across levels; the first one, the local player, gets the controller and grabber.</summary>
    public static PlayerAvatar Spawn(string steamId, string playerName)
    {
        var go = new GameObject("Player Avatar " + playerName);
        DontDestroyOnLoad(go);
        go.AddComponent<PlayerHealth>();
        if (instance == null)
        {
            go.AddComponent<PlayerController>();
            go.AddComponent<PhysGrabber>();
        }
        var avatar = go.AddComponent<PlayerAvatar>();
        avatar.playerHealth.playerAvatar = avatar;
        avatar.steamID = steamId;
        avatar.playerName = playerName;
        return avatar;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToStatsManagerRPC(string _playerName, string _steamID)
    {
        playerName = _playerName;
        steamID = _steamID;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerDeath(int enemyIndex) => deadSet = true;
}

public class PlayerHealth : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public int health = 100;
    public int maxHealth = 100;
    public float invincibleTimer;

    private void Update()
    {
        if (invincibleTimer > 0f) invincibleTimer -= Time.deltaTime;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1)
    {
        if (invincibleTimer > 0f || health <= 0) return;
        health = Mathf.Max(0, health - damage);
        if (health <= 0) playerAvatar.PlayerDeath(enemyIndex);
    }

    public void Heal(int healAmount, bool effect = true)
    {
        health = System.Math.Min(maxHealth, health + healAmount);
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float EnergyStart = 40f;
    public float EnergyCurrent = 40f;
    public float sprintRechargeAmount = 2f;
    public float MoveSpeed = 1f;
    public float SprintSpeed = 3f;
    public bool Crouching;
    public float playerOriginalMoveSpeed;
    public float playerOriginalSprintSpeed;
    public float overrideSpeedMultiplier = 1f;
    public float overrideSpeedTimer;

    private void Awake()
    {
        instance = this;
        playerOriginalMoveSpeed = MoveSpeed;
        playerOriginalSprintSpeed = SprintSpeed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (EnergyCurrent < EnergyStart) EnergyCurrent = Mathf.Min(EnergyStart, EnergyCurrent + sprintRechargeAmount * Time.deltaTime);
        if (overrideSpeedTimer > 0f) overrideSpeedTimer -= Time.deltaTime;
        else overrideSpeedMultiplier = 1f;
    }

    public void OverrideSpeed(float _speedMulti, float _time = 0.1f)
    {
        overrideSpeedMultiplier = _speedMulti;
        overrideSpeedTimer = _time;
    }
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public bool grabbed;
    public PhysGrabObject grabbedPhysGrabObject;

    private void Awake() => instance = this;
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMouseX() => Input.GetAxis("Mouse X");
}

public class FlashlightController : MonoBehaviour
{
    public static FlashlightController Instance;
    public Light spotlight;
    private void Awake() => Instance = this;
}
