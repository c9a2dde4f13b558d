// Stand-in for Unity's UI: RectTransform, Canvas, CanvasGroup, RectOffset (UnityEngine), UIBehaviour
// (UnityEngine.EventSystems) and Graphic, Image and the vertical layout group (UnityEngine.UI).
// Rects follow Unity's anchor/pivot rules; a layout group places its children when the canvas would
// rebuild (after LateUpdate here: in its own LateUpdate).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }

    public class RectTransform : Transform
    {
        Vector2 _anchorMin = new(0.5f, 0.5f), _anchorMax = new(0.5f, 0.5f), _pivot = new(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        // Changing anchors or pivot keeps anchoredPosition, as in Unity.
        public Vector2 anchorMin { get => _anchorMin; set { var a = anchoredPosition; _anchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => _anchorMax; set { var a = anchoredPosition; _anchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get => _pivot; set { var a = anchoredPosition; _pivot = value; anchoredPosition = a; } }

        // The pivot's place relative to the anchors' reference point in the parent's rect.
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint();
            set { var p = value + AnchorPoint(); localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        // Local rect around the pivot: size = sizeDelta + the anchors' share of the parent; a root
        // screen-space canvas covers the screen.
        public Rect rect
        {
            get
            {
                var size = parent == null && GetComponent<Canvas>() is { renderMode: not RenderMode.WorldSpace }
                    ? new Vector2(Screen.width, Screen.height)
                    : sizeDelta + Vector2.Scale(_anchorMax - _anchorMin, ParentRect().size);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        Rect ParentRect() => (parent as RectTransform)?.rect ?? default;
        Vector2 AnchorPoint()
        {
            var p = ParentRect();
            return p.min + Vector2.Scale(p.size, _anchorMin + Vector2.Scale(_anchorMax - _anchorMin, _pivot));
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
    }

    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) => (this.left, this.top, this.bottom) = (left, top, bottom);
        public int left { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        // Unity's graphics require a RectTransform; one is added if the object has a plain Transform.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    // Stacks the active children top-down from padding.top with `spacing` between them, keeping each
    // child's own size (the group doesn't control child sizes).
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        void LateUpdate()
        {
            if (transform is not RectTransform box) return;
            var r = box.rect;
            var y = r.yMax - padding.top;
            foreach (var c in box.children)
            {
                if (c is not RectTransform rt || !c.gameObject.activeSelf) continue;
                var s = rt.rect.size;
                rt.localPosition = new Vector3(r.xMin + padding.left + s.x * rt.pivot.x, y - s.y * (1f - rt.pivot.y), rt.localPosition.z);
                y -= s.y + spacing;
            }
        }
    }
}
