// Stand-in for Unity's UnityEngine module: the members the game's scripts call, and Host, the few
// members of the stand-in's own that do the Unity player's part (scenes, frames).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using N = System.Numerics;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) => Type = type;
        public Type Type { get; }
    }

    public enum Space
    {
        World,
        Self
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static Vector2 zero => default;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => default;
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 forward => new(0, 0, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal N.Vector3 Numerics => new(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        private const float Deg = MathF.PI / 180;
        private N.Quaternion _q;
        private Quaternion(N.Quaternion q) => _q = q;
        public static Quaternion identity => new(N.Quaternion.Identity);
        public static Quaternion Euler(float x, float y, float z) => new(N.Quaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg));
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = N.Vector3.Normalize(forward.Numerics);
            return new(N.Quaternion.CreateFromYawPitchRoll(MathF.Atan2(f.X, f.Z), -MathF.Asin(Math.Clamp(f.Y, -1, 1)), 0));
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new(N.Quaternion.Slerp(a._q, b._q, Math.Clamp(t, 0, 1)));
        internal Quaternion Inverse() => new(N.Quaternion.Inverse(_q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a._q * b._q);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(N.Vector3.Transform(v.Numerics, q._q));
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        private static readonly System.Random _random = new();
        public static Vector3 insideUnitSphere
        {
            get
            {
                var v = Vector3.one;
                while (v.magnitude > 1)
                {
                    v = new Vector3(_random.NextSingle() * 2 - 1, _random.NextSingle() * 2 - 1, _random.NextSingle() * 2 - 1);
                }
                return v;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame is one fixed step, so Update sees 0.02 just as FixedUpdate does, unlike
        /// Unity, where deltaTime follows the real frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output with a prefix, unlike Unity's console log; the container test
        /// captures it there.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _file;

        // Host: the file the prefs are kept in, read anew when it is set.
        public static string HostFile
        {
            get => _file;
            set => _values = File.Exists(_file = value) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(value)) : new();
        }

        static PlayerPrefs() => HostFile = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        public static string GetString(string key, string defaultValue) => _values.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => _values[key] = value;
        /// <summary>
        /// Values reach the file only through Save; Unity also writes them when the application
        /// quits.
        /// </summary>
        public static void Save() => File.WriteAllText(_file, JsonConvert.SerializeObject(_values));
    }

    public class Object
    {
        /// <summary>
        /// Only a null check: unlike Unity, an object removed by a scene load still tests true.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        public static T FindFirstObjectByType<T>() where T : Object => Host.Active<T>().FirstOrDefault();

        public static void DontDestroyOnLoad(Object target) => (target as GameObject ?? ((Component)target).gameObject).keep = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool keep;
        public string name;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Add(transform);
            Host.Objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag: no OnEnable or OnDisable is sent, and a component first activated later
        /// wakes at the next frame, not at once as in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component
        {
            foreach (var required in typeof(T).GetCustomAttributes<RequireComponent>(true))
            {
                if (!components.Any(required.Type.IsInstanceOfType))
                {
                    Add((Component)Activator.CreateInstance(required.Type));
                }
            }
            return (T)Add(Activator.CreateInstance<T>());
        }

        private Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (!Host.Loading && activeInHierarchy)
            {
                Host.Wake(component);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        public void Invoke(string methodName, float time) => Host.Invokes.Add((this, methodName, Time.time + time));
    }

    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
            }
        }

        public Vector3 position
        {
            // Parent scale is ignored, unlike Unity, where a parent's localScale also scales a
            // child's offset.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.Inverse() * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.Inverse() * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? rotation * translation : translation;
        /// <summary>
        /// Direct children by exact name only; Unity's Find also takes a path such as "a/b".
        /// </summary>
        public Transform Find(string childName) => _children.FirstOrDefault(c => c.gameObject.name == childName);
    }

    public class RectTransform : Transform
    {
    }

    public class Camera : Component
    {
        public float fieldOfView = 60;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        private Vector3 _force;
        private Quaternion? _moveRotation;
        public float mass = 1;
        public Vector3 linearVelocity;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 force) => _force += force;
        public void MoveRotation(Quaternion rot) => _moveRotation = rot;

        /// <summary>
        /// Only forces and MoveRotation move the body: no gravity, drag, angular velocity or
        /// collisions, unlike Unity's Rigidbody, whose gravity is on by default.
        /// </summary>
        internal void Step()
        {
            linearVelocity += _force * (Time.fixedDeltaTime / mass);
            transform.position += linearVelocity * Time.fixedDeltaTime;
            rotation = _moveRotation ?? rotation;
            _force = Vector3.zero;
            _moveRotation = null;
        }
    }

    /// <summary>
    /// Host: what the Unity player does and scripts have no API for. A frame is one fixed step.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> Objects = new();
        internal static readonly List<(MonoBehaviour target, string method, float time)> Invokes = new();
        private static readonly HashSet<(Collider, Collider)> _touching = new();
        private static int _frames;
        internal static bool Loading;

        /// <summary>A fresh start of the player: no objects, no time passed.</summary>
        public static void Clear()
        {
            Objects.Clear();
            Invokes.Clear();
            _touching.Clear();
            _frames = 0;
            Time.time = 0;
        }

        // Keeps only DontDestroyOnLoad objects, then builds a scene and wakes it.
        internal static void Load(Action build)
        {
            Objects.RemoveAll(g => !g.keep);
            Loading = true;
            build();
            Loading = false;
            Active<MonoBehaviour>().ForEach(Wake);
        }

        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour { awoken: false } behaviour)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
        }

        public static void Run(float seconds)
        {
            for (var i = 0; i < MathF.Round(seconds / Time.fixedDeltaTime); i++)
            {
                Frame();
            }
        }

        private static void Frame()
        {
            Time.time = ++_frames * Time.fixedDeltaTime;
            foreach (var behaviour in Active<MonoBehaviour>().Where(b => !b.started))
            {
                Wake(behaviour);
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Active<MonoBehaviour>().ForEach(b => Send(b, "FixedUpdate"));
            Active<Rigidbody>().ForEach(r => r.Step());
            Triggers();
            Active<MonoBehaviour>().ForEach(b => Send(b, "Update"));
            foreach (var call in Invokes.Where(i => i.time <= Time.time).ToList())
            {
                Invokes.Remove(call);
                Send(call.target, call.method);
            }
            DG.Tweening.Tweener.Tick();
            Active<MonoBehaviour>().ForEach(b => Send(b, "LateUpdate"));
        }

        private static void Triggers()
        {
            var colliders = Active<BoxCollider>();
            // Axis-aligned boxes, rotation ignored; only OnTriggerEnter is sent, to the trigger's
            // own object, while Unity also messages the other collider, sends exit and stay, and
            // needs a Rigidbody on one side.
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var other in colliders.Where(c => c.gameObject != trigger.gameObject))
                {
                    if (!Overlap(trigger, other))
                    {
                        _touching.Remove((trigger, other));
                    }
                    else if (_touching.Add((trigger, other)))
                    {
                        trigger.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, "OnTriggerEnter", other));
                    }
                }
            }
        }

        private static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 d = a.transform.position - b.transform.position, s = (a.size + b.size) * 0.5f;
            return Math.Abs(d.x) < s.x && Math.Abs(d.y) < s.y && Math.Abs(d.z) < s.z;
        }

        internal static List<T> Active<T>() => Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToList();

        // A scene load earlier in the frame may have destroyed the target.
        private static void Send(MonoBehaviour target, string method, params object[] args)
        {
            if (Objects.Contains(target.gameObject))
            {
                // DoNotWrapExceptions lets a script's exception surface as itself and end Run;
                // Unity logs such exceptions and carries on.
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
        public string name;
    }

    public static class SceneManager
    {
        private static int _active;

        // Host: the build's scenes in build index order, each with what creates its objects.
        public static readonly List<(string name, Action build)> HostBuild = new();

        public static Scene GetActiveScene() => new() { buildIndex = _active, name = HostBuild[_active].name };
        public static void LoadScene(string sceneName) => LoadScene(HostBuild.FindIndex(s => s.name == sceneName));

        public static void LoadScene(int sceneBuildIndex)
        {
            // The load happens at once, mid-frame, and an unknown name gives index -1 and throws;
            // Unity completes LoadScene in the next frame and only logs an unknown scene.
            _active = sceneBuildIndex;
            Host.Load(HostBuild[sceneBuildIndex].build);
        }
    }
}
