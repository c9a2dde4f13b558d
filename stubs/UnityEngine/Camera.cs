// Stand-in for UnityEngine.Camera: Camera.main and the perspective/orthographic projection from world
// points to viewport (0..1) and screen (pixels) points. The camera looks along its transform's +Z.
namespace UnityEngine;

public class Camera : Behaviour
{
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float fieldOfView { get; set; } = 60f; // vertical, degrees

    // The first enabled camera tagged MainCamera.
    public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

    // Half the view height at distance z.
    float HalfHeight(float z) => orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

    public Vector3 WorldToViewportPoint(Vector3 world)
    {
        var p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
        var h = HalfHeight(p.z);
        if (h == 0) return new(0.5f, 0.5f, p.z);
        return new(0.5f + p.x / (2 * h * Screen.width / Screen.height), 0.5f + p.y / (2 * h), p.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 world)
    {
        var v = WorldToViewportPoint(world);
        return new(v.x * Screen.width, v.y * Screen.height, v.z);
    }
}
