// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Events),
// which can't be had here. It holds only what the plug-in and the example use, done plainly:
// objects live in a scene with components and a transform hierarchy, a frame step calls Update,
// and loading a scene destroys the old one's objects. No rendering and no physics simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private int id = ++lastId;
        internal bool destroyed;
        public string name;

        public int GetInstanceID() => id;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        /// <summary>
        /// Destruction happens at once here, including the OnDestroy call, whereas Unity defers
        /// Destroy until after the current frame's updates.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.Kill();
                return;
            }
            GameObject go = (GameObject)obj;
            foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
            go.transform.SetParent(null, false);
            GameObject.live.Remove(go);
            go.destroyed = true;
            foreach (Component comp in go.components.ToArray()) comp.Kill();
        }

        /// <summary>
        /// This stub marks any object, parented or not, whereas Unity keeps only root objects, or
        /// components on root objects, across loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.scene = SceneManager.dontDestroyOnLoad;
        }

        /// <summary>Copies the object with its components; the copy keeps the original's active state.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            copy.transform.position = position;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                var clone = (Component)c.MemberwiseClone();
                ((Object)clone).id = ++lastId;
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.live.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene = SceneManager.active;
        private bool selfActive = true;

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => selfActive = value;

        /// <summary>Adds the component and calls its Awake; a UI graphic's object gets a RectTransform.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is UI.Graphic && !(transform is RectTransform)) UseRectTransform();
            if (component is MonoBehaviour behaviour) behaviour.SendMessage("Awake");
            return component;
        }

        private void UseRectTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { gameObject = this };
            rect.SetParent(old.parent, false);
            rect.localPosition = old.localPosition;
            foreach (Transform child in old.children.ToArray()) child.SetParent(rect, false);
            old.SetParent(null, false);
            components[components.IndexOf(old)] = rect;
            transform = rect;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() =>
            gameObject.components.OfType<T>()
                .Concat(transform.children.Where(t => t.gameObject.activeSelf).SelectMany(t => t.GetComponentsInChildren<T>()))
                .ToArray();

        internal void Kill()
        {
            if (destroyed) return;
            if (this is MonoBehaviour behaviour) behaviour.SendMessage("OnDestroy");
            destroyed = true;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // Only the parents' offsets are summed; parent rotation and scale, which Unity
            // applies, play no part here.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localEulerAngles += new Vector3(xAngle, yAngle, zAngle);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Unity calls these messages (Awake, Update, OnDestroy) whatever their access.
        internal void SendMessage(string method)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    /// <summary>The engine's player loop, which the host steps one frame at a time.</summary>
    public static class EngineLoop
    {
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) b.SendMessage("Update");
            }
        }
    }

    public class Renderer : Component
    {
        private Material instance;
        public bool enabled { get; set; } = true;
        public Material material => instance ?? (instance = new Material());
    }

    public class MeshRenderer : Renderer { }
    public class Collider : Component { }

    /// <summary>
    /// No simulation runs in this stub: velocity stays as set and gravity is never applied, unlike
    /// a non-kinematic Unity rigidbody.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Color color { get; set; }
        /// <summary>
        /// This stub reports true only for properties already set through SetColor, whereas Unity
        /// answers from the material's shader.
        /// </summary>
        public bool HasProperty(string property) => colors.ContainsKey(property);
        public void SetColor(string property, Color value) => colors[property] = value;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name yields a new shader here, whereas Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Font : Object { }

    public struct ContactPoint
    {
        public Vector3 normal;
    }

    /// <summary>What a physics contact hands to OnCollisionEnter; the host makes it.</summary>
    public class Collision
    {
        private readonly ContactPoint contact;
        public Collision(GameObject other, Vector3 normal) { gameObject = other; contact.normal = normal; }
        public GameObject gameObject { get; }
        /// <summary>
        /// Every index returns the single contact here, whereas Unity throws for an index outside
        /// the contacts.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public static class Physics
    {
        // The game's own setting.
        public static Vector3 gravity = new Vector3(0f, -40f, 0f);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => GameObject.live.SelectMany(g => g.components.OfType<T>()).ToArray();
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();
        /// <summary>
        /// System.Random is used here, so a seed gives a different sequence than the same seed in
        /// Unity.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Reflect(Vector3 direction, Vector3 normal) => direction - 2f * Dot(direction, normal) * normal;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta ? target : current + toTarget / distance * maxDistanceDelta;
        }

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1f, 0f, 0f, 1f);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static int lastHandle;
        internal static Scene active = new Scene { name = "Init", handle = ++lastHandle };
        internal static readonly Scene dontDestroyOnLoad = new Scene { name = "DontDestroyOnLoad", handle = -1 };

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event Events.UnityAction<Scene> sceneUnloaded;

        /// <summary>Unloads the active scene, destroying its objects but those kept by DontDestroyOnLoad, and loads the named one.</summary>
        public static void LoadScene(string sceneName)
        {
            Scene old = active;
            sceneUnloaded?.Invoke(old);
            foreach (GameObject go in GameObject.live.ToArray())
            {
                if (go.transform.parent == null && go.scene.handle == old.handle) Object.Destroy(go);
            }
            active = new Scene { name = sceneName, handle = ++lastHandle };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
