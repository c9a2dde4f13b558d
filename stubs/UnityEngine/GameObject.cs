// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: components on a
// GameObject, active state, and Unity's messages (Awake/OnEnable/Start/OnDisable/OnDestroy) by reflection.
using System.Reflection;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal static int building; // > 0 while Instantiate builds a copy: no messages yet
    internal bool dontDestroyOnLoad;
    bool _active = true;

    public GameObject(string name) { this.name = name; AddComponent(typeof(Transform)); }

    public Transform transform => (Transform)components[0];
    /// <summary>
    /// Any int is accepted here, while Unity takes only layers 0 to 31.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is accepted here, while Unity throws when the tag is not defined in the tag
    /// manager.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => _active;
    public bool activeInHierarchy => !destroyed && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) { if (_active == value) return; _active = value; Refresh(); }

    // Builds a component: its parameterless constructor, else its only (IntPtr) one.
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"AddComponent: {type} is not a component");
        if (typeof(Transform).IsAssignableFrom(type) && components.Count > 0 && (type == typeof(Transform) || components[0].GetType() == type)) return null;
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var c = type.GetConstructor(all, Type.EmptyTypes) is { } ctor
            ? (Component)ctor.Invoke(null)
            : (Component)(type.GetConstructor(all, new[] { typeof(IntPtr) }) ?? throw new MissingMethodException(type + " has no usable constructor"))
                .Invoke(new object[] { Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase.NewPointer() });
        c.go = this;
        if (c is Transform nt && components.Count > 0)
        {
            // A Transform subclass (RectTransform) takes the place of the plain Transform.
            var old = (Transform)components[0];
            nt.TakeOver(old); components[0] = nt; old.DestroyNow();
        }
        else components.Add(c);
        Refresh();
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive) => InChildren(includeInactive).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(includeInactive).OfType<T>().ToArray();

    IEnumerable<Component> InChildren(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) yield break;
        foreach (var c in components.ToArray()) yield return c;
        foreach (var ch in transform.children.ToArray())
            foreach (var c in ch.gameObject.InChildren(includeInactive)) yield return c;
    }

    // The first active GameObject with this name.
    public static GameObject Find(string name) => Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    internal static IEnumerable<GameObject> Roots() => Live.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToArray();

    internal bool dying;
    internal override void DestroyNow()
    {
        if (destroyed || dying) return;
        dying = true;
        foreach (var ch in transform.children.ToArray()) ch.gameObject.DestroyNow();
        for (int i = components.Count - 1; i >= 1; i--) components[i].DestroyNow();
        _active = false; Refresh();
        transform.DetachFromParent();
        components[0].DestroyNow();
        base.DestroyNow();
    }

    // Sends Awake/OnEnable/OnDisable to the behaviours under this object whose state changed.
    internal void Refresh()
    {
        if (building > 0) return;
        foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) mb.Sync();
        foreach (var ch in transform.children.ToArray()) ch.gameObject.Refresh();
    }

    internal static GameObject CloneShell(GameObject src, Dictionary<Object, Object> map)
    {
        building++;
        try
        {
            var go = new GameObject(src.name) { _active = src._active, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            map[src] = go;
            foreach (var c in src.components) map[c] = c is Transform && c.GetType() == go.transform.GetType() ? go.transform : go.AddComponent(c.GetType());
            foreach (var ch in src.transform.children) CloneShell(ch.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
        finally { building--; }
    }
}

public class Component : Object
{
    internal GameObject go;
    public Component() { }
    public Component(IntPtr pointer) : base(pointer) { }

    public GameObject gameObject => go;
    public Transform transform => go?.transform;
    public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

    internal override void DestroyNow()
    {
        if (destroyed) return;
        // Destroying a GameObject's own Transform destroys the whole object here, while Unity
        // refuses and logs an error instead.
        if (this is Transform && go != null && !go.dying && go.components[0] == this) { go.DestroyNow(); return; }
        go?.components.Remove(this);
        if (this is MonoBehaviour mb) mb.Sync(true);
        base.DestroyNow();
    }
}

public class Behaviour : Component
{
    bool _enabled = true;
    public Behaviour() { }
    public Behaviour(IntPtr pointer) : base(pointer) { }
    public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour mb) mb.Sync(); } }
    public bool isActiveAndEnabled => _enabled && go != null && !destroyed && go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, live, started;
    public MonoBehaviour() { }
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }

    internal void Sync(bool dying = false)
    {
        if (GameObject.building > 0 && !dying) return;
        if (!dying && !awoken && go != null && go.activeInHierarchy) { awoken = true; Send("Awake"); }
        bool should = !dying && awoken && isActiveAndEnabled;
        if (should != live) { live = should; Send(should ? "OnEnable" : "OnDisable"); }
        if (dying && awoken) Send("OnDestroy");
    }

    static readonly Dictionary<(Type, string), MethodInfo> _messages = new();
    internal void Send(string message)
    {
        var key = (GetType(), message);
        if (!_messages.TryGetValue(key, out var m))
        {
            for (var t = GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            _messages[key] = m;
        }
        if (m == null) return;
        try { m.Invoke(this, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
    }
}
