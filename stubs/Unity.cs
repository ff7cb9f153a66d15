// Stand-in for Unity: objects, components, IMGUI drawn as text. Host (not Unity's) sends frames, keys and clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool m_destroyed;
    public string name;
    public static bool operator ==(Object a, Object b) => a is null || a.m_destroyed ? b is null || b.m_destroyed : (object)a == b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o != null;

    /// <summary>
    /// Here only a GameObject can be destroyed, and at once; Unity also destroys single components
    /// and does so at the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!(obj is GameObject go) || !go) return;
        go.m_components.ForEach(c => c.m_destroyed = true);
        go.m_destroyed = GameObject.s_all.Remove(go);
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> s_all = new();
    internal readonly List<Component> m_components = new();
    public bool activeSelf = true;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        s_all.Add(this);
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this;
        m_components.Add(c);
        Host.Call(c, "Awake");
        return c;
    }

    public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();
    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();
    public void SetActive(bool value) => activeSelf = value;
    public void SendMessage(string methodName) => m_components.ToList().ForEach(c => Host.Call(c, methodName));
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
}

public class MonoBehaviour : Component { }

public class Transform : Component
{
    private readonly List<Transform> m_children = new();
    public Vector3 position;
    public Transform parent;
    /// <summary>
    /// Only a direct child's name matches here, while Unity's Find also follows paths such as
    /// "a/b".
    /// </summary>
    public Transform Find(string n) => m_children.Find(c => c.gameObject.name == n);

    /// <summary>
    /// The old parent keeps this child in its list here; Unity moves the child.
    /// </summary>
    public void SetParent(Transform p)
    {
        parent = p;
        p.m_children.Add(this);
    }
}

public static class Host
{
    public static readonly HashSet<KeyCode> Held = new(), Down = new();
    public static readonly List<string> Clicks = new(), Drawn = new();

    // Time advances, the keys go down, Update then OnGUI reach every active object.
    public static void Frame(params KeyCode[] down)
    {
        Time.time += 0.1f;
        Down.UnionWith(down);
        Send("Update");
        Drawn.Clear();
        Send("OnGUI");
        Down.Clear();
        Clicks.Clear();
    }

    // A new scene a while later.
    public static void Reset()
    {
        GameObject.s_all.ToList().ForEach(Object.Destroy);
        Held.Clear();
        Time.time += 10f;
    }

    private static void Send(string method) => GameObject.s_all.ToList().ForEach(g => { if (g && g.activeSelf) g.SendMessage(method); });
    internal static bool Clicked(string text) => Clicks.Remove(Clicks.Find(l => text.Trim().StartsWith(l)));

    internal static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
}

public static class GUI
{
    public delegate void WindowFunction(int id);
    public static Color backgroundColor;
    public static void DragWindow(Rect position) { }
}

public sealed class GUILayoutOption { }

public static class GUILayout
{
    /// <summary>
    /// Returns the rect unchanged and draws the content as text at once; Unity returns the rect
    /// moved by dragging and sized to the layout.
    /// </summary>
    public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
    {
        Host.Drawn.Add("== " + text + " ==");
        func(id);
        return screenRect;
    }

    public static void Label(string text, params GUILayoutOption[] options) => Host.Drawn.Add(text);
    public static bool Button(string text) => Host.Drawn.Add("[" + text + "]", Host.Clicked(text));
    public static bool Toggle(bool value, string text) => Host.Drawn.Add((value ? "[x]" : "[ ]") + text, Host.Clicked(text) != value);
    public static float HorizontalSlider(float value, float min, float max, params GUILayoutOption[] options) => Host.Drawn.Add($"{min} <{value}> {max}", value);
    private static T Add<T>(this List<string> drawn, string line, T result) { drawn.Add(line); return result; }
    public static GUILayoutOption Width(float width) => null;
    public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
    public static void Space(float pixels) { }
    public static void EndScrollView() { }
    public static void BeginHorizontal() { }
    public static void EndHorizontal() { }
}

public struct Vector2 { }

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public float sqrMagnitude => x * x + y * y + z * z;
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    public static Color white => new(1f, 1f, 1f, 1f);
    public static Color red => new(1f, 0f, 0f, 1f);
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Round(float f) => (float)Math.Round(f);
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
}

public static class Time { public static float time; }
public static class Screen { public static int width = 1920, height = 1080; }
public enum KeyCode { None, E, G, L, Escape, F7, LeftShift, LeftAlt }
public enum CursorLockMode { None, Locked }
