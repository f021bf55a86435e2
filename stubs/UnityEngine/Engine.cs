// Stand-in for the Unity engine (UnityEngine): objects, components, the frame loop and coroutines. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The host's one entry point into the stand-in engine: frames, keys and scene loads.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        /// <summary>One frame: Start of the behaviours not yet started, Update of every behaviour, then the coroutines.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var behaviours = Scene.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
                if (!b.started && b.IsRunning) { b.started = true; Call(b, "Start"); }
            foreach (var b in behaviours)
                if (b.started && b.IsRunning) Call(b, "Update");
            foreach (var b in behaviours)
                if (b.IsRunning) b.StepCoroutines();
        }

        /// <summary>Frames of deltaTime until the given seconds have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (var t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }

        public static void Hold(KeyCode key) => HeldKeys.Add(key);
        public static void Release(KeyCode key) => HeldKeys.Remove(key);
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;

        /// <summary>Loads a new scene: every object but those kept by DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene()
        {
            foreach (var g in Scene.ToArray())
                if (!g.keep && g.transform.parent == null) Object.Destroy(g);
        }

        // Awake, Start and Update are found by name, private or public, as Unity does.
        internal static void Call(Component c, string method)
        {
            // Only Awake, Start and Update are ever invoked here, whereas Unity also calls
            // OnEnable, LateUpdate, FixedUpdate, OnDestroy and others.
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(c, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.HeldKeys.Contains(key);
        /// <summary>
        /// An axis that was never set gives 0 here, whereas Unity throws for an axis missing from
        /// its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => Engine.Axes.TryGetValue(axisName, out var v) ? v : 0f;
    }

    /// <summary>
    /// Only None and the letter keys exist here, whereas Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode { None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// A hash code, so two live objects can share an ID, unlike Unity's unique instance IDs.
        /// </summary>
        public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>Puts a copy of the original's components into the scene at the position, then runs their Awake.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // Rotation is ignored and children are not copied. Reference fields of the clones
            // still point at the original's objects, whereas Unity remaps them to the copy.
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            var added = original.components.Where(c => !(c is Transform)).Select(c => c.CloneTo(copy)).ToList();
            copy.components.AddRange(added);
            foreach (var c in added) Engine.Call(c, "Awake");
            return copy;
        }

        /// <summary>
        /// Any object is marked, child or not, whereas Unity only honours this for root objects and
        /// warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).keep = true;

        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var c in g.components) c.destroyed = true;
                Engine.Scene.Remove(g);
            }
            // Destruction is immediate here, whereas Unity waits until the end of the current
            // frame's update.
            obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        private readonly bool _inScene;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject") : this(name, true) { }

        private GameObject(string name, bool inScene)
        {
            this.name = name;
            _inScene = inScene;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (inScene) Engine.Scene.Add(this);
        }

        /// <summary>A prefab: not in the scene, its components wake only in the copies Instantiate makes.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (_inScene) Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndChildren().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        private IEnumerable<GameObject> SelfAndChildren() =>
            new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.SelfAndChildren()));

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal virtual Component CloneTo(GameObject target)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = target;
            return c;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        /// <summary>
        /// Always world forward, whatever the rotation, whereas Unity derives it from the
        /// transform's rotation.
        /// </summary>
        public Vector3 forward => Vector3.forward;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal readonly IEnumerator Routine;
        internal Coroutine(IEnumerator routine) { Routine = routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        private List<Coroutine> _coroutines = new List<Coroutine>();

        internal bool IsRunning => enabled && !destroyed;

        /// <summary>Runs the routine to its first yield now, then one step a frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            if (routine.MoveNext()) _coroutines.Add(co);
            return co;
        }

        public void StopAllCoroutines() => _coroutines.Clear();

        internal void StepCoroutines()
        {
            // Whatever a routine yields waits exactly one frame, so a WaitForSeconds or a nested
            // routine is not waited out as in Unity.
            foreach (var co in _coroutines.ToArray())
                if (_coroutines.Contains(co) && !co.Routine.MoveNext()) _coroutines.Remove(co);
        }

        internal override Component CloneTo(GameObject target)
        {
            var c = (MonoBehaviour)base.CloneTo(target);
            c.started = false;
            c._coroutines = new List<Coroutine>();
            return c;
        }
    }

    /// <summary>The assets of the game's Resources folders, by path.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => Assets[path] = asset;
        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out var a) ? a as T : null;
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }
}
