// Stand-in for UnityEngine.Object: a registry of live engine objects, Unity's "destroyed == null",
// Destroy/DestroyImmediate, Instantiate (deep copy), FindObjectsOfType, DontDestroyOnLoad; ScriptableObject, Resources.
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

/// <summary>
/// Only HideAndDontSave of Unity's HideFlags is declared, with Unity's value.
/// </summary>
public enum HideFlags { HideAndDontSave = 61 }

public class Object : Il2CppObjectBase
{
    internal static readonly List<Object> Live = new();
    internal static readonly List<Object> PendingDestroy = new();
    internal bool destroyed;
    string _name = "";

    public Object() : this(IntPtr.Zero) { }
    public Object(IntPtr pointer) : base(pointer) { Live.Add(this); }

    public virtual string name { get => _name; set => _name = value ?? ""; }
    public HideFlags hideFlags { get; set; }
    public override string ToString() => $"{name} ({GetType().FullName})";

    static bool Alive(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object u ? this == u : o is null && !Alive(this);
    public override int GetHashCode() => base.GetHashCode();

    // Destroy: at the end of the current frame (EngineHost.Frame), or now with DestroyImmediate.
    public static void Destroy(Object obj) { if (Alive(obj) && !PendingDestroy.Contains(obj)) PendingDestroy.Add(obj); }
    public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }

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
        if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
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

    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
    public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
    public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type) => FindObjectsOfType(type, false);
    public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type, bool includeInactive) =>
        new(Find(type.StandInType, includeInactive).ToArray());

    // Instantiate: a deep copy of a GameObject hierarchy (or of one component's GameObject), under parent
    // (local values kept) or, without one, at the original's world place.
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        // A ScriptableObject or other Object that is neither GameObject nor Component fails this
        // cast with InvalidCastException, whereas Unity clones such objects too.
        var sourceGo = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var copyGo = GameObject.CloneShell(sourceGo, map);
        foreach (var (from, to) in map)
        {
            if (from is Component) CopyFields(from, to, map);
            if (from is Transform st) ((Transform)to).CopyLocal(st);
        }
        copyGo.name = sourceGo.name + "(Clone)";
        var tr = copyGo.transform;
        if (parent != null) tr.SetParent(parent, false);
        else { tr.position = sourceGo.transform.position; tr.rotation = sourceGo.transform.rotation; }
        copyGo.Refresh();
        return (T)map[original];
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
        // Every instance field is copied, private ones without SerializeField included, whereas
        // Unity's Instantiate copies only serialized fields and leaves the rest as a new instance
        // has them.
        foreach (var f in FieldsOf(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
        if (to is MonoBehaviour mb) mb.awoken = mb.live = mb.started = false;
    }

    static object Remap(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case Object o: return map.TryGetValue(o, out var c) ? c : o;
            // Arrays of primitive elements such as int[] and plain class instances fall to the
            // default case and are shared between original and copy; Unity gives the copy its own
            // serialized data.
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

public class ScriptableObject : Object { }

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find(typeof(T), true).Cast<T>().ToArray();
}
