// Stand-in for UnityEngine.Camera: Camera.main and the perspective/orthographic projection between
// world, viewport (0..1) and screen (pixels) points. The camera looks along its transform's +Z.
namespace UnityEngine;

public class Camera : Behaviour
{
    public Camera() { }
    public Camera(IntPtr pointer) : base(pointer) { }
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float fieldOfView { get; set; } = 60f; // vertical, degrees
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public float depth { get; set; }
    public Color backgroundColor { get; set; } = Color.black;
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;
    public float aspect => Screen.height == 0 ? 1 : (float)Screen.width / Screen.height;

    // The first enabled camera tagged MainCamera.
    public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
    public static Camera[] allCameras => Object.Live.OfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
    public static int allCamerasCount => allCameras.Length;

    // Half the view height at distance z.
    float HalfHeight(float z) => orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

    public Vector3 WorldToViewportPoint(Vector3 world)
    {
        var p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
        var h = HalfHeight(p.z);
        if (h == 0) return new(0.5f, 0.5f, p.z);
        return new(0.5f + p.x / (2 * h * aspect), 0.5f + p.y / (2 * h), p.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 world)
    {
        var v = WorldToViewportPoint(world);
        return new(v.x * pixelWidth, v.y * pixelHeight, v.z);
    }
    public Vector3 ViewportToWorldPoint(Vector3 v)
    {
        var h = HalfHeight(v.z);
        var p = new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, v.z);
        return transform.position + transform.rotation * p;
    }
    public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new(s.x / pixelWidth, s.y / pixelHeight, s.z));
    public Vector3 ScreenToViewportPoint(Vector3 s) => new(s.x / pixelWidth, s.y / pixelHeight, s.z);
    public Vector3 ViewportToScreenPoint(Vector3 v) => new(v.x * pixelWidth, v.y * pixelHeight, v.z);
}
