// Stand-in for UnityEngine.Object: a registry of live engine objects, Unity's "destroyed == null",
// Destroy/DestroyImmediate, Instantiate (deep copy), FindObjectsOfType, DontDestroyOnLoad.
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class Object : Il2CppObjectBase
{
    internal static readonly List<Object> Live = new();
    internal static readonly List<Object> PendingDestroy = new();
    static int _nextId;
    internal bool destroyed;
    internal bool dontDestroyOnLoad;
    readonly int _id = Interlocked.Increment(ref _nextId);
    string _name = "";

    public Object() : this(IntPtr.Zero) { }
    public Object(IntPtr pointer) : base(pointer) { Live.Add(this); }

    public virtual string name { get => _name; set => _name = value ?? ""; }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => _id;
    public override string ToString() => $"{name} ({GetType().FullName})";

    static bool Alive(Object o) => o is not null && !o.destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object u ? this == u : o is null && !Alive(this);
    public override int GetHashCode() => _id;

    // Destroy: at the end of the current frame (EngineHost.Frame), or now with DestroyImmediate.
    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t)
    {
        if (!Alive(obj)) return;
        if (t > 0) { EngineHost.DestroyAt(obj, Time.time + t); return; }
        if (!PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
    }
    public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

    internal virtual void DestroyNow() { Live.Remove(this); destroyed = true; WasCollected = true; }

    internal static void FlushDestroyed()
    {
        while (PendingDestroy.Count > 0)
        {
            var o = PendingDestroy[0]; PendingDestroy.RemoveAt(0);
            if (Alive(o)) o.DestroyNow();
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        if (go == null) { if (Alive(target)) target.dontDestroyOnLoad = true; return; }
        go.transform.root.gameObject.dontDestroyOnLoad = true;
    }

    // Finding: scene objects only (assets and objects without a GameObject count when they are plain Objects).
    internal static IEnumerable<Object> Find(Type type, bool includeInactive) =>
        Live.ToArray().Where(o => Alive(o) && type.IsInstanceOfType(o) && (includeInactive || IsActive(o)));
    static bool IsActive(Object o) => o switch
    {
        GameObject g => g.activeInHierarchy,
        Behaviour b => b.isActiveAndEnabled,
        Component c => c.gameObject.activeInHierarchy,
        _ => true,
    };
    static Type StandIn(Il2CppSystem.Type t) => t.StandInType;

    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
    public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type) => FindObjectsOfType(type, false);
    public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type, bool includeInactive) =>
        new(Find(StandIn(type), includeInactive).ToArray());
    public static Object[] FindObjectsOfType(Type type) => Find(type, false).ToArray();
    public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Find(type, includeInactive).ToArray();
    public static Object FindObjectOfType(Il2CppSystem.Type type) => Find(StandIn(type), false).FirstOrDefault();

    // Instantiate: a deep copy of a GameObject hierarchy (or of one component's GameObject) or of a plain object.
    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
    {
        var copy = (T)Clone(original, parent, true);
        var t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
        if (t is not null) { t.position = position; t.rotation = rotation; }
        return copy;
    }
    public static Object Instantiate(Object original) => Clone(original, null, null);

    static Object Clone(Object original, Transform parent, bool? worldPositionStays)
    {
        if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
        if (sourceGo == null)
        {
            var map0 = new Dictionary<Object, Object>();
            var c = (Object)Activator.CreateInstance(original.GetType(), true)!;
            map0[original] = c; CopyFields(original, c, map0); c.name = original.name + "(Clone)";
            return c;
        }
        var map = new Dictionary<Object, Object>();
        var copyGo = GameObject.CloneShell(sourceGo, map);
        foreach (var pair in map.ToArray())
            if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
        foreach (var pair in map.ToArray()) if (pair.Key is Transform st) ((Transform)pair.Value).CopyLocal(st);
        copyGo.name = sourceGo.name + "(Clone)";
        var tr = copyGo.transform;
        if (parent != null)
        {
            var (p, r, s) = (sourceGo.transform.position, sourceGo.transform.rotation, sourceGo.transform.localScale);
            tr.SetParent(parent, false);
            if (worldPositionStays == true) { tr.position = p; tr.rotation = r; }
        }
        else { tr.localPosition = sourceGo.transform.position; tr.localRotation = sourceGo.transform.rotation; }
        copyGo.Awaken();
        return map[original];
    }

    static readonly Dictionary<Type, FieldInfo[]> _fields = new();
    static FieldInfo[] FieldsOf(Type t)
    {
        if (_fields.TryGetValue(t, out var f)) return f;
        var list = new List<FieldInfo>();
        for (var x = t; x != null && x != typeof(Component) && x != typeof(Transform) && x != typeof(Object) && x != typeof(Il2CppObjectBase); x = x.BaseType)
            list.AddRange(x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        return _fields[t] = list.ToArray();
    }

    // Copies a component's fields; references into the copied hierarchy go to the copies, lists/arrays are copied.
    static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
    {
        foreach (var f in FieldsOf(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
        if (to is MonoBehaviour mb) mb.awoken = mb.live = mb.started = false;
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case Object o: return map.TryGetValue(o, out var c) ? c : o;
            case Array a when a.GetType().GetElementType() is { } et && !et.IsPrimitive:
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            case System.Collections.IList l when v.GetType().IsGenericType && v.GetType().Namespace == "System.Collections.Generic":
                var nl = (System.Collections.IList)Activator.CreateInstance(v.GetType())!;
                foreach (var item in l) nl.Add(Remap(item, map));
                return nl;
            default: return v;
        }
    }
}

public class ScriptableObject : Object
{
    public ScriptableObject() { }
    public ScriptableObject(IntPtr pointer) : base(pointer) { }
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find(typeof(T), true).Cast<T>().ToArray();
    public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) => new(Object.Find(type.StandInType, true).ToArray());
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.Find(type, true).ToArray();
}
