// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that
// src/ calls, plus Engine, the frame step that the host (example/) and the tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object {
    public string name;

    public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) {
        var copy = Copy(original, parent);
        copy.name += "(Clone)";
        return copy;
    }

    // Copies the object with its children and their components.
    static GameObject Copy(GameObject original, Transform parent) {
        var copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
        copy.components.Clear();
        foreach (var component in original.components) {
            var clone = component.CopyTo(copy);
            copy.components.Add(clone);
            if (clone is Transform t) copy.transform = t;
        }
        copy.transform.SetParent(parent);
        foreach (var child in original.transform.children.ToList()) {
            Copy(child.gameObject, copy.transform);
        }
        return copy;
    }

    /// <summary>
    /// Removes the object and its children at once, and it takes only a GameObject, so passing a
    /// component makes the cast throw. Unity also destroys a given component and delays destruction
    /// to the end of the frame.
    /// </summary>
    public static void Destroy(Object obj) {
        var gameObject = (GameObject)obj;
        gameObject.transform.SetParent(null);
        foreach (var child in gameObject.transform.children.ToList()) Destroy(child.gameObject);
        Engine.objects.Remove(gameObject);
    }
}

public class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    public Transform transform;
    public string tag = "Untagged";
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name) {
        this.name = name;
        AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    // A Transform (such as a RectTransform), added before the object has a parent or children,
    // takes the place of the one it has.
    public T AddComponent<T>() where T : Component, new() {
        var component = new T { gameObject = this };
        if (component is Transform t) {
            components.Remove(transform);
            transform = t;
        }
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// Searches inactive children too, whereas Unity's GetComponentInChildren skips inactive
    /// objects by default.
    /// </summary>
    public T GetComponentInChildren<T>() {
        return components.OfType<T>()
            .Concat(transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()))
            .FirstOrDefault(c => c != null);
    }

    /// <summary>
    /// Only sets the flag; Unity also sends OnEnable or OnDisable and stops the object's coroutines
    /// on deactivation.
    /// </summary>
    public void SetActive(bool value) { activeSelf = value; }

    public static GameObject Find(string name) => Engine.Active.FirstOrDefault(o => o.name == name);

    /// <summary>
    /// An unknown tag gives an empty array here, where Unity throws for a tag that is not defined.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active.Where(o => o.tag == tag).ToArray();
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

    internal virtual Component CopyTo(GameObject owner) {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class Transform : Component {
    /// <summary>
    /// A plain field that does not follow the parent, unlike Unity, where a child's world position
    /// moves with its parent.
    /// </summary>
    public Vector3 position;
    public Vector3 localEulerAngles;
    public Transform parent { get; private set; }
    internal List<Transform> children = new List<Transform>();

    public void SetParent(Transform newParent) {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

    // Each angle is kept in [0, 360), as the engine reports them.
    public void Rotate(float x, float y, float z) {
        Vector3 a = localEulerAngles;
        localEulerAngles = new Vector3(Wrap(a.x + x), Wrap(a.y + y), Wrap(a.z + z));
    }

    static float Wrap(float angle) => (angle % 360 + 360) % 360;

    internal override Component CopyTo(GameObject owner) {
        var copy = (Transform)base.CopyTo(owner);
        copy.parent = null;
        copy.children = new List<Transform>();
        return copy;
    }
}

public class RectTransform : Transform {
    public Vector2 offsetMin;
}

public class MonoBehaviour : Component {
    internal bool started;

    public void StartCoroutine(IEnumerator routine) {
        var coroutine = new Engine.Coroutine { owner = this, routine = routine };
        Engine.coroutines.Add(coroutine);
        Engine.Advance(coroutine);
    }
}

/// <summary>
/// The engine's frame loop: the host calls Step with a fixed game-time step.
/// </summary>
public static class Engine {
    internal class Coroutine {
        public MonoBehaviour owner;
        public IEnumerator routine;
        public float until;
    }

    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static string sceneToLoad;
    internal static IEnumerable<GameObject> Active => objects.Where(o => o.activeInHierarchy).ToList();
    // Builds the named scene's objects; set by the host.
    public static Action<string> SceneBuilder;

    public static void Reset() {
        objects.Clear();
        coroutines.Clear();
        sceneToLoad = null;
        Time.time = 0;
        Application.quitRequested = false;
        Microphone.End(null);
    }

    public static void Step(float deltaTime) {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        // A scene loaded in the last frame takes the place of the current one.
        if (sceneToLoad != null) {
            objects.Clear();
            coroutines.Clear();
            SceneBuilder?.Invoke(sceneToLoad);
            sceneToLoad = null;
        }
        var behaviours = Active.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        foreach (var behaviour in behaviours.Where(b => !b.started)) {
            behaviour.started = true;
            if (Call(behaviour, "Start") is IEnumerator routine) behaviour.StartCoroutine(routine);
        }
        foreach (var behaviour in behaviours) Call(behaviour, "Update");
        foreach (var coroutine in coroutines.ToList()) {
            // A coroutine keeps running while its object is inactive, as long as the object is not
            // destroyed; Unity stops it on deactivation.
            if (Time.time >= coroutine.until && objects.Contains(coroutine.owner.gameObject)) Advance(coroutine);
        }
        Input.mouseDown = false;
        Input.keyDown = KeyCode.None;
    }

    static object Call(MonoBehaviour behaviour, string method) {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;
        return behaviour.GetType().GetMethod(method, flags)?.Invoke(behaviour, null);
    }

    internal static void Advance(Coroutine coroutine) {
        if (!coroutine.routine.MoveNext()) {
            coroutines.Remove(coroutine);
        }
        else {
            coroutine.until = Time.time + ((coroutine.routine.Current as WaitForSeconds)?.seconds ?? 0);
        }
    }
}

public class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public static class Time {
    public static float deltaTime, time;
}

public enum KeyCode { None, Escape }

// The host sets a press; it lasts one frame.
public static class Input {
    public static Vector3 mousePosition, acceleration;
    public static bool mouseDown;
    public static KeyCode keyDown;
    public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    public static bool GetKeyDown(KeyCode key) => key == keyDown;
}

public static class Application {
    public static bool quitRequested;

    // PERSISTENT_DATA_PATH names the folder, else one under the user's home.
    public static string persistentDataPath {
        get {
            string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(path)) {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".puppet");
            }
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// Only sets the flag the host checks, where Unity's Quit ends the player.
    /// </summary>
    public static void Quit() { quitRequested = true; }
}

public static class Debug {
    public static void Log(object message) { Console.WriteLine(message); }
}

public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
}

public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Color {
    public float r, g, b;
    public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    public static Color yellow => new Color(1, 0.92f, 0.016f);
}

public static class Mathf {
    public const float Infinity = float.PositiveInfinity;
    public static float Round(float f) => (float)Math.Round(f);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
}

public static class Random {
    static readonly System.Random random = new System.Random();

    public static int Range(int min, int max) => random.Next(min, max);

    static float Between(float min, float max) => min + (float)random.NextDouble() * (max - min);

    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) {
        float h = Between(hueMin, hueMax) * 6, s = Between(saturationMin, saturationMax), v = Between(valueMin, valueMax);
        float Channel(float n) {
            float k = (n + h) % 6;
            return v - v * s * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1));
        }
        return new Color(Channel(5), Channel(3), Channel(1));
    }
}

// Screen pixels are world units.
public class Camera : Component {
    public static Camera main => Engine.Active.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

// A box of size around its object's position.
public class Collider2D : Component {
    public Vector2 size;
}

public struct RaycastHit2D {
    public Collider2D collider;
    public Transform transform => collider?.transform;
}

public static class Physics2D {
    // Hits the collider that holds the origin.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) {
        // Direction and distance are ignored here, and the first collider whose box holds the
        // origin is hit; Unity casts from the origin along the direction up to the distance.
        var hit = Engine.Active.Select(o => o.GetComponent<Collider2D>())
            .FirstOrDefault(c => c != null && Math.Abs(origin.x - c.transform.position.x) <= c.size.x / 2
                && Math.Abs(origin.y - c.transform.position.y) <= c.size.y / 2);
        return new RaycastHit2D { collider = hit };
    }
}

public class Material {
    public Color color;
}

public class Renderer : Component {
    public Material material = new Material();
}

public class Animator : Component {
    readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
    public void SetBool(string name, bool value) { bools[name] = value; }
    public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
}

public static class GUI {
    /// <summary>
    /// Both are no-ops, unlike Unity, which names the next control and moves keyboard focus to a
    /// named one.
    /// </summary>
    public static void SetNextControlName(string name) { }
    public static void FocusControl(string name) { }
}
