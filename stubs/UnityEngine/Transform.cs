// Stand-in for UnityEngine.Transform: the parent/child tree, sibling order, and local values with
// world position/rotation/scale computed through the parents.
namespace UnityEngine;

/// <summary>
/// Stores local position, rotation and scale and gets world values by walking up the parent chain.
/// SetParent saves the world values first and, when they should stay, solves new local ones from
/// them, with a zero parent scale axis giving zero.
/// </summary>
public class Transform : Component
{
    Transform _parent;
    internal readonly List<Transform> children = new();
    Vector3 _lp, _ls = Vector3.one;
    Quaternion _lr = Quaternion.identity;

    public Transform parent { get => _parent; set => SetParent(value, true); }
    public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == _parent) return;
        if (p != null && p.IsChildOf(this)) return;
        Vector3 pos = position, scale = lossyScale; var rot = rotation;
        DetachFromParent();
        _parent = p;
        p?.children.Add(this);
        if (worldPositionStays)
        {
            position = pos; rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            _ls = new(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        gameObject.Refresh();
    }
    internal void DetachFromParent() { _parent?.children.Remove(this); _parent = null; }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
    public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : GameObject.Roots().ToList().IndexOf(gameObject);
    public void SetSiblingIndex(int index)
    {
        // Unlike Unity, which reorders root objects in the scene, a transform without a parent
        // keeps its place here.
        if (_parent == null) return;
        var list = _parent.children; list.Remove(this);
        list.Insert(Math.Clamp(index, 0, list.Count), this);
    }

    // Finds a child by name, or by path "a/b/c" (inactive children too, as Unity does).
    public Transform Find(string path)
    {
        var t = this;
        foreach (var part in path.Split('/'))
        {
            t = t.children.FirstOrDefault(c => c.name == part);
            if (t == null) return null;
        }
        return t;
    }

    public Vector3 localPosition { get => _lp; set => _lp = value; }
    public Vector3 localScale { get => _ls; set => _ls = value; }

    public Vector3 position
    {
        get => _parent == null ? _lp : _parent.TransformPoint(_lp);
        set => _lp = _parent == null ? value : _parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => _parent == null ? _lr : _parent.rotation * _lr;
        set => _lr = (_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);

    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

    public Vector3 TransformPoint(Vector3 p)
    {
        var local = _lp + _lr * Vector3.Scale(_ls, p);
        return _parent == null ? local : _parent.TransformPoint(local);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        var inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
        var v = Quaternion.Inverse(_lr) * (inParent - _lp);
        return new(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
    }

    // Instantiate copies the local values; a RectTransform takes over the tree of the Transform it replaces.
    internal void CopyLocal(Transform src) { _lp = src._lp; _lr = src._lr; _ls = src._ls; }
    internal void TakeOver(Transform old)
    {
        CopyLocal(old);
        _parent = old._parent;
        if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
        foreach (var c in old.children) { c._parent = this; children.Add(c); }
        old.children.Clear(); old._parent = null;
    }
}
