// Stand-in for R.E.P.O.'s level: generator, enemies, valuables, lights, extraction, charging station, shop and grenades.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => StartCoroutine(Generate());

    /// <summary>Generates the level over frames like the game: enemies, valuables, lights, charging station, extraction point, haul goal.</summary>
    private IEnumerator Generate()
    {
        yield return null;
        if (SemiFunc.RunIsLevel())
        {
            var enemyDirector = EnemyDirector.instance;
            enemyDirector.AmountSetup();
            for (var i = 0; i < enemyDirector.enemyList.Count; i++) SpawnEnemy(enemyDirector.enemyList[i].name, new Vector3(i * 4f, 0f, 20f));
            for (var i = 0; i < 8; i++) SpawnValuable("Valuable " + i, 500f + 250f * i, i >= 6, new Vector3(i * 2f, 0f, 5f));
            for (var i = 0; i < 6; i++)
            {
                var lamp = new GameObject("Lamp " + i);
                lamp.transform.position = new Vector3(i * 5f, 3f, 0f);
                lamp.AddComponent<Light>();
                lamp.AddComponent<PropLight>();
            }
            new GameObject("Charging Station").AddComponent<ChargingStation>();
            new GameObject("Extraction Point").AddComponent<ExtractionPoint>().grenadeRef = new PrefabRef { ResourcePath = "Items/Item Grenade Explosive" };
            LightManager.instance.Setup();
            RoundDirector.instance.StartRoundLogic(20000);
        }
        Generated = true;
        RunManager.instance.restarting = false;
    }

    private static void SpawnEnemy(string setupName, Vector3 position)
    {
        var go = new GameObject(setupName);
        go.transform.position = position;
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Renderer>().materials = new[] { new Material(), new Material { color = new Color(0.8f, 0.2f, 0.2f) } };
        go.AddComponent<HurtCollider>();
        go.AddComponent<EnemyNavMeshAgent>();
        go.AddComponent<EnemyHealth>();
    }

    /// <summary>A valuable as the level places it, or as an enemy drops it (with EnemyValuable).</summary>
    public static ValuableObject SpawnValuable(string valuableName, float value, bool droppedByEnemy, Vector3 position)
    {
        var go = new GameObject(valuableName);
        go.transform.position = position;
        var valuable = go.AddComponent<ValuableObject>();
        valuable.valuePreset = value;
        if (droppedByEnemy) go.AddComponent<EnemyValuable>();
        go.AddComponent<PhysGrabObject>();
        go.AddComponent<PhysGrabObjectImpactDetector>();
        return valuable;
    }
}

public class EnemySetup : ScriptableObject { }

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = Setups("Enemy - Gnome", "Enemy Group - 10 Gnomes", "Enemy - Shadow", "Enemy - Tick", "Enemy - Animal", "Enemy - Hidden");
    public List<EnemySetup> enemiesDifficulty2 = Setups("Enemy - Elsa", "Enemy - Bowtie", "Enemy - Birthday Boy", "Enemy - Tricycle", "Enemy Group - 6 Bangs", "Enemy - Head Grabber");
    public List<EnemySetup> enemiesDifficulty3 = Setups("Enemy - Hunter", "Enemy - Robe");
    public int amountDifficulty1 = 3, amountDifficulty2 = 2, amountDifficulty3 = 1;
    public List<EnemySetup> enemyList = new List<EnemySetup>();
    public int totalAmount;

    private void Awake() => instance = this;

    private static List<EnemySetup> Setups(params string[] names) => names.Select(n => new EnemySetup { name = n }).ToList();

    /// <summary>The amounts of each difficulty's setups, drawn at random from its pool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AmountSetup()
    {
        enemyList.Clear();
        void Pick(List<EnemySetup> pool, int amount)
        {
            for (var i = 0; i < amount && pool.Count > 0; i++) enemyList.Add(pool[Random.Range(0, pool.Count)]);
        }
        Pick(enemiesDifficulty1, amountDifficulty1);
        Pick(enemiesDifficulty2, amountDifficulty2);
        Pick(enemiesDifficulty3, amountDifficulty3);
        totalAmount = enemyList.Count;
    }
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    public int healthCurrent;
    public bool spawnValuable = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => healthCurrent = health;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int _damage, Vector3 _hurtDirection) => healthCurrent -= _damage;
}

public class EnemyNavMeshAgent : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class HurtCollider : MonoBehaviour
{
    public int playerDamage = 20;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class EnemyValuable : MonoBehaviour { }

public class ValuableObject : MonoBehaviour
{
    public float valuePreset = 1000f;
    public float dollarValueOriginal;
    public float dollarValueCurrent;
    public bool dollarValueSet;

    private void Start() => DollarValueSetLogic();

    /// <summary>Sets the value from the preset, once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DollarValueSetLogic()
    {
        if (dollarValueSet) return;
        dollarValueOriginal = valuePreset;
        dollarValueCurrent = valuePreset;
        dollarValueSet = true;
    }
}

public class PhysGrabObject : MonoBehaviour
{
    public bool spawned;
    private void Start() => spawned = true;
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool isValuable;
    public float fragilityMultiplier = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => isValuable = GetComponent<ValuableObject>() != null;
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public int haulGoal;
    public bool allExtractionPointsCompleted;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartRoundLogic(int value) => haulGoal = value;
}

public class ExtractionPoint : MonoBehaviour
{
    public PrefabRef grenadeRef;
    public int haulCurrent = 10000;
    public bool completed;

    /// <summary>The haul goes into the run currency, in thousands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateComplete()
    {
        SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + haulCurrent / 1000);
        completed = true;
        RoundDirector.instance.allExtractionPointsCompleted = FindObjectsOfType<ExtractionPoint>().All(p => p.completed);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateTaxReturn() => SemiFunc.StatSetRunCurrency(SemiFunc.StatGetRunCurrency() + haulCurrent / 1000);
}

public class ChargingStation : MonoBehaviour
{
    public int chargeSegments = 10;
    public int chargeSegmentCurrent;
    public int chargeTotal;
    public float chargeFloat;
    public float chargeScale;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        chargeTotal = 30;
        chargeFloat = chargeScale = chargeTotal / 100f;
        chargeSegmentCurrent = Mathf.RoundToInt(chargeFloat * chargeSegments);
    }
}

public class PropLight : MonoBehaviour
{
    public Light lightComponent;
    public bool emissionOn = true;

    private void Awake() => lightComponent = GetComponent<Light>();

    public void SetIntensity(float intensity) => lightComponent.intensity = intensity;
}

public class LightManager : MonoBehaviour
{
    public static LightManager instance;
    public List<PropLight> propLights = new List<PropLight>();

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    public void Setup() => propLights = FindObjectsOfType<PropLight>().ToList();

    // One light switched off a frame.
    private IEnumerator TurnOffLights()
    {
        foreach (var propLight in propLights)
        {
            propLight.lightComponent.enabled = false;
            yield return null;
        }
    }

    private IEnumerator TurnOffEmissions()
    {
        foreach (var propLight in propLights)
        {
            propLight.emissionOn = false;
            yield return null;
        }
    }
}

public class EnvironmentDirector : MonoBehaviour
{
    public static EnvironmentDirector instance;
    public Color AmbientColor = new Color(0.3f, 0.3f, 0.35f);
    public float AmbientTransitionLerp;
    public Color FogColor = new Color(0.2f, 0.2f, 0.25f);
    public float FogStartDistance = 10f;
    public float FogEndDistance = 60f;
    public float FogTransitionLerp;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        RenderSettings.ambientLight = AmbientColor;
        RenderSettings.fog = true;
        RenderSettings.fogColor = FogColor;
        RenderSettings.fogStartDistance = FogStartDistance;
        RenderSettings.fogEndDistance = FogEndDistance;
    }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public float itemValueMultiplier = 4f;
    private void Awake() => instance = this;
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
    public void ToggleItem(bool toggle, int player = -1) => toggleState = toggle;
}

public class ItemGrenade : MonoBehaviour
{
    public bool isSpawnedGrenade;
    public float tickTime;
}

public class ItemGrenadeHuman : MonoBehaviour
{
    public void Initialize() { }
    public void Spawn() { }
}
